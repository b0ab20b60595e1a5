/*
 * Entry point whose Awake applies patches and registers gallery commands only when an interface
 * exists, and whose OnDestroy removes those patches again.
 */
using BepInEx;
using HarmonyLib;
using Jotunn.Managers;

namespace NorroLor
{
    [BepInPlugin(Guid, "NorroLor Components", "1.0.0")]
    [BepInDependency("com.jotunn.jotunn", BepInDependency.DependencyFlags.HardDependency)]
    public sealed class UIComponentsPlugin : BaseUnityPlugin
    {
        public const string Guid = "belbevan.uicomponents";

        private void Awake()
        {
            if (GUIManager.IsHeadless())
            {
                return;
            }

            new Harmony(Guid).PatchAll();
            ComponentGallery.RegisterCommands(gameObject, message => Logger.LogInfo(message));
        }

        private void OnDestroy()
        {
            // A new Harmony instance with the same Guid id is enough to remove the patches that
            // Awake applied.
            new Harmony(Guid).UnpatchSelf();
        }
    }
}
