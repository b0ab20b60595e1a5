/*
 * Unity UI pieces built from code: three MaskableGraphic meshes (a ringed round marker, a rounded
 * and optionally feathered panel, a sort triangle), pointer-driven behaviours that recolor, repeat
 * or show tips, and a ScrollRect subclass with its own wheel animation. The graphics rebuild only
 * through SetVerticesDirty, so any code that changes their public fields must call it. ScrollView
 * keeps its wheel state across OnScroll and LateUpdate and drops it as soon as something else
 * moves the content. The Harmony patches at the end read UI.WindowOpen and UI.WindowCameraGuarded,
 * and while those are set they suppress or replace the game's input, camera, cursor and menu
 * updates.
 */
using HarmonyLib;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using UObject = UnityEngine.Object;

namespace NorroLor
{
    public sealed class ButtonCaptionStyle : MonoBehaviour { public Color EnabledColor; }
    /// <summary>
    /// A left press on an interactable Button arms the repeat. After 0.35 s of holding, Action
    /// fires every 0.075 s of unscaled time, so a 0.5 s hold fires at 0.35, 0.425 and 0.5. Release,
    /// exit or disable stops it. Click invokes Action only when no repeat fired and then clears the
    /// flag, so a long hold does not end with one more call.
    /// </summary>
    public sealed class NativeRepeatButton : MonoBehaviour, IPointerDownHandler, IPointerUpHandler, IPointerExitHandler
    { public Button Button; public System.Action Action; bool _held, _repeated; float _next; public void OnPointerDown(PointerEventData eventData) { if (eventData.button!=PointerEventData.InputButton.Left || Button==null || !Button.interactable) return; _held=true; _repeated=false; _next=Time.unscaledTime+0.35f; } public void OnPointerUp(PointerEventData data){ _held=false; } public void OnPointerExit(PointerEventData data){ _held=false; } void OnDisable(){ _held=false; _repeated=false; } void Update(){ if(!_held) return; if(!Input.GetMouseButton(0) || Button==null || !Button.interactable){ _held=false; return; } if(Time.unscaledTime<_next) return; _repeated=true; _next+=0.075f; Action?.Invoke(); } public void Click(){ if(!_repeated) Action?.Invoke(); _repeated=false; } }
    
/// <summary>
/// Draws a marker as a centre fan plus seven rings of 64 vertices each, with colours that step
/// outward from face to track to rim to transparent.
/// </summary>
public sealed class NativeMarkerGraphic : MaskableGraphic
{
    /// <summary>
    /// A FaceInner or FaceOuter with zero alpha means the gradient is taken from color when the
    /// mesh is built.
    /// </summary>
    public Color Track, Rim, FaceInner, FaceOuter;
    const int Steps = 64;
    /// <summary>
    /// Negative angles make the shared unit directions run clockwise.
    /// </summary>
    static readonly Vector2[] Directions = CreateDirections();
    public void Set(Color value)
    {
        color = value;
        FaceInner = Color.Lerp(value, Color.white, 0.16f);
        // FaceOuter blends toward Track, so Track must be assigned before Set is called.
        FaceOuter = Color.Lerp(value, Track, 0.18f);
        SetVerticesDirty();
    }
    /// <summary>
    /// Without an outline the rim takes the track colour and blends into it.
    /// </summary>
    public void SetOutlined(bool outlined) { Rim = outlined ? UI.NativeGoldBorder : Track; SetVerticesDirty(); }
    static Vector2[] CreateDirections()
    {
        var directions = new Vector2[Steps];
        for (int index=0; index<Steps; index++) { float angle=-Mathf.PI*2f*index/Steps; directions[index]=new Vector2(Mathf.Cos(angle),Mathf.Sin(angle)); }
        return directions;
    }
    protected override void OnPopulateMesh(VertexHelper mesh)
    {
        // Radii under 3 px draw nothing.
        mesh.Clear(); var rect=rectTransform.rect; float radius=Mathf.Min(rect.width,rect.height)*0.5f; if(radius<3f)return;
        // Example: radius 10 gives mark 5.4 and track 8.65, so the ring radii are 2.16, 5.05,
        // 5.75, 8.3, 8.9, 9.45 and 10.
        Vector2 center=rect.center; float mark=radius*0.54f,track=radius-1.35f;
        Color gradientInner=FaceInner.a>0f?FaceInner:Color.Lerp(color,Color.white,0.16f);
        Color gradientOuter=FaceOuter.a>0f?FaceOuter:Color.Lerp(color,Track,0.18f);
        // The 0.7 px bands around the mark and track edges, and the last ring fading to alpha
        // zero, soften each colour boundary.
        float[] radii={mark*0.4f,mark-0.35f,mark+0.35f,track-0.35f,track+0.25f,radius-0.55f,radius};
        Color outerTransparent=Rim;outerTransparent.a=0f;
        Color[] colors={gradientInner,color,gradientOuter,Track,Rim,Rim,outerTransparent};
        mesh.AddVert(center,gradientInner,Vector2.zero);
        // Vertex 0 is the centre, and ring r, step s sits at index 1 + r*64 + s.
        for(int ring=0;ring<radii.Length;ring++) for(int step=0;step<Steps;step++) mesh.AddVert(center+Directions[step]*radii[ring],colors[ring],Vector2.zero);
        // A fan joins the centre to ring 0. Each later ring meets the previous one as two
        // triangles per step, and next wraps back to 0 after 63.
        for(int step=0;step<Steps;step++) { int next=(step+1)%Steps; mesh.AddTriangle(0,1+step,1+next); for(int ring=1;ring<radii.Length;ring++){int inner=1+(ring-1)*Steps,outer=inner+Steps;mesh.AddTriangle(inner+step,outer+step,outer+next);mesh.AddTriangle(inner+step,outer+next,inner+next);} }
    }
}
/// <summary>
/// Fills the whole rect: Ascending puts the base on the bottom edge and the tip at the top,
/// otherwise the reverse.
/// </summary>
public sealed class NativeSortTriangle : MaskableGraphic
{ public bool Ascending; protected override void OnPopulateMesh(VertexHelper mesh){mesh.Clear();var r=rectTransform.rect;float baseY=Ascending?r.yMin:r.yMax,tipY=Ascending?r.yMax:r.yMin;mesh.AddVert(new Vector2(r.xMin,baseY),color,Vector2.zero);mesh.AddVert(new Vector2(r.xMax,baseY),color,Vector2.zero);mesh.AddVert(new Vector2(r.center.x,tipY),color,Vector2.zero);mesh.AddTriangle(0,1,2);} }
/// <summary>
/// Recolors a marker face and caption for hover. Hover counts only when the attached Button exists
/// and is interactable, and a non-interactable button gets UI.NativeDisabledText on its caption.
/// </summary>
public sealed class NativeInfoButtonVisual : MonoBehaviour,IPointerEnterHandler,IPointerExitHandler
{
 public NativeMarkerGraphic Face; public Text Caption; static readonly Color FaceIdle=new Color(.31f,.25f,.17f,1),FaceHover=new Color(.96f,.71f,.30f,1),TrackColor=new Color(.16f,.14f,.12f,1),RimIdle=new Color(.76f,.61f,.29f,1),RimHover=new Color(.94f,.72f,.32f,1),TextIdle=new Color(.88f,.85f,.78f,1),TextHover=Color.white;
 bool _hover;
 public void Refresh(){Apply(_hover);}
 /// <summary>
 /// _hover keeps the raw pointer state before masking, so Refresh after the button turns
 /// interactable again brings back hover while the pointer is still over it.
 /// </summary>
 void Apply(bool hover){_hover=hover;var button=GetComponent<Button>();bool interactable=button!=null&&button.interactable;hover&=interactable;if(Face!=null){Color color=hover?FaceHover:FaceIdle;Face.color=color;Face.Track=Color.Lerp(TrackColor,color,0.16f);Face.Rim=hover?RimHover:RimIdle;Face.FaceInner=Color.Lerp(color,Color.white,hover?0.20f:0.14f);Face.FaceOuter=Color.Lerp(color,TrackColor,hover?0.22f:0.15f);Face.SetVerticesDirty();}if(Caption!=null)Caption.color=!interactable?UI.NativeDisabledText:hover?TextHover:TextIdle;}
 public void OnPointerEnter(PointerEventData eventData){Apply(true);}public void OnPointerExit(PointerEventData eventData){Apply(false);}
 void OnDisable(){Apply(false);}void Start(){Apply(false);}
}
/// <summary>
/// Overlays a formatted Display on an InputField. While the field is focused, the raw text is shown
/// in white and Display is hidden. Otherwise the field text is cleared to transparent and Display
/// shows the formatted value.
/// </summary>
public sealed class NativeSignedInputDisplay : MonoBehaviour
{
 /// <summary>
 /// _editing starts null so the first frame always applies the focus state.
 /// </summary>
 public InputField Field; public Text Display; string _lastText; bool? _editing; RectTransform _displayRect; Vector2 _basePosition;
 void LateUpdate()
 {
 if(Field==null || Display==null)return;
 // The display's original anchoredPosition is captured once, on the first frame, as the base for
 // later shifts.
 if(_displayRect==null){_displayRect=Display.GetComponent<RectTransform>();if(_displayRect!=null)_basePosition=_displayRect.anchoredPosition;}
 bool editing=Field.isFocused;if(_editing!=editing){_editing=editing;Display.enabled=!editing;Field.textComponent.color=editing?Color.white:Color.clear;}
 // Formatting runs only when the text changes outside editing. Text that does not parse as an int
 // is shown unchanged.
 if(editing || _lastText==Field.text)return;_lastText=Field.text;bool parsed=int.TryParse(_lastText,out int number);Display.text=parsed?UI.NativeSignedQuantity(number,true,"0"):_lastText;
 // Negative numbers shift the display 4 px left of its base position.
 if(_displayRect!=null)_displayRect.anchoredPosition=_basePosition+new Vector2(parsed && number<0?-4f:0f,0f);
 }
}
/// <summary>
/// Fills a rounded rectangle with a fan from its centre to 28 edge vertices. A feather adds a
/// second ring whose colour fades to alpha zero.
/// </summary>
public sealed class NativeRoundedSurface : MaskableGraphic
{
 public float Radius = 4f, Feather;
 public void SetRadius(float radius){Radius=radius;SetVerticesDirty();}
 public void SetFeather(float feather){Feather=feather;SetVerticesDirty();}
 protected override void OnPopulateMesh(VertexHelper mesh)
 {
 mesh.Clear(); var rect=rectTransform.rect; if(rect.width<=0f||rect.height<=0f)return;
 // Example: a 100×40 rect with Radius 30 uses radius 20, and Feather is capped at that radius.
 const int segments=28; float radius=Mathf.Clamp(Radius,0f,Mathf.Min(rect.width,rect.height)*0.5f), feather=Mathf.Clamp(Feather,0f,radius);
 mesh.AddVert(rect.center,color,Vector2.zero);
 // The solid ring sits at radius minus feather around the same corner centres, so the opaque area
 // shrinks by the feather width.
 AddRing(mesh,rect,radius,radius-feather,color,segments);
 for(int i=0;i<segments;i++)mesh.AddTriangle(0,1+i,1+(i+1)%segments);
 if(feather>0f)
 {
  Color outer=color; outer.a=0f;
  AddRing(mesh,rect,radius,radius,outer,segments);
  for(int i=0;i<segments;i++){int next=(i+1)%segments;mesh.AddTriangle(1+i,1+segments+i,1+segments+next);mesh.AddTriangle(1+i,1+segments+next,1+next);}
 }
 }
 static void AddRing(VertexHelper mesh,Rect rect,float radius,float ringRadius,Color tint,int segments)
 {
 // segments/4-1 = 6 gives seven vertices per corner, endpoints included, so the four corners
 // produce exactly 28 vertices.
 int perCorner=segments/4-1;
 for(int corner=0;corner<4;corner++)
 {
  // Corners run counter-clockwise from bottom-right: 0 bottom-right, 1 top-right, 2 top-left, 3
  // bottom-left. Straight edges join them between corners, and at radius 0 each corner's vertices
  // meet at the rect corner.
  float cx=corner<2?rect.xMax-radius:rect.xMin+radius,cy=corner==0||corner==3?rect.yMin+radius:rect.yMax-radius;
  float start=(-90+corner*90)*Mathf.Deg2Rad,end=(-90+corner*90+90)*Mathf.Deg2Rad;
  for(int segment=0;segment<=perCorner;segment++)
  {
   float angle=Mathf.Lerp(start,end,segment/(float)perCorner);
   mesh.AddVert(new Vector2(cx+Mathf.Cos(angle)*ringRadius,cy+Mathf.Sin(angle)*ringRadius),tint,Vector2.zero);
  }
 }
 }
}
/// <summary>
/// Wheel input sets a target offset in pixels from the start, and LateUpdate eases toward it.
/// Repeated notches speed up within a burst, and after a pause the target snaps to a step or row. A
/// drag or any outside position change cancels the animation.
/// </summary>
public sealed class ScrollView : ScrollRect
{
 public const float RowHeight = 26f;
 const float BurstWindow = 0.2f, SettleDelay = 0.18f;
 /// <summary>
 /// _lastWheel starts at -10 so the first notch never counts as part of a burst.
 /// </summary>
 float _lastWheel = -10f, _speed = 1f, _direction, _target, _lastApplied, _lastRange;
 bool _wheelActive;
 /// <summary>
 /// Places visible rows one pitch apart starting at first, hides the rest and skips rows without a
 /// root. Three visible rows with pitch 30 land at first.y, +30 and +60, and the content height
 /// becomes 94.
 /// </summary>
 public int LayoutRows<T>(System.Collections.Generic.IEnumerable<T> rows,System.Func<T,GameObject> root,System.Func<T,bool> visible,Rect first,float pitch)
 {
 int visibleRows=0;
 foreach(var row in rows)
 {
  var card=root(row);
  if(card==null)continue;
  bool show=visible(row);
  card.SetActive(show);
  if(show)NativeUI.SetRect(card,new Rect(first.x,first.y+visibleRows++*pitch,first.width,first.height));
 }
 SetContentHeight(visibleRows*pitch+4f);
 return visibleRows;
 }
 public bool SnapToChildRows { get; set; }
 public float WheelStep { get; set; } = RowHeight;
 public float MaximumSpeed { get; set; } = 6f;
 float SnapOffset(float goal,float range)
 {
  // Without row snapping, the goal rounds to a multiple of WheelStep within range, so 70 with a
  // step of 26 becomes 78. The 0.01 floor keeps the division away from zero.
  if(!SnapToChildRows)
   return Mathf.Clamp(Mathf.Round(goal/Mathf.Max(0.01f,WheelStep))*Mathf.Max(0.01f,WheelStep),0f,range);
  // With row snapping the candidates are 0, range and each active child's position minus 4 px. The
  // nearest wins, and on a tie the earlier candidate stays.
  float best=0f,bestDistance=Mathf.Abs(goal);
  float endDistance=Mathf.Abs(range-goal);
  if(endDistance<bestDistance){best=range;bestDistance=endDistance;}
  for(int index=0;index<content.childCount;index++)
  {
   var row=content.GetChild(index) as RectTransform;
   if(row==null || !row.gameObject.activeSelf)continue;
   // Vertical rows sit at negative anchored y, so negating it gives a downward offset.
   var position=horizontal?row.anchoredPosition.x:-row.anchoredPosition.y;
   float candidate=Mathf.Clamp(position-4f,0f,range),distance=Mathf.Abs(goal-candidate);
   if(distance<bestDistance){best=candidate;bestDistance=distance;}
  }
  return best;
 }
 /// <summary>
 /// The scrollable distance, which is 0 when the content fits inside the viewport.
 /// </summary>
 float Range { get {return content==null||viewport==null?0:Mathf.Max(0,horizontal?(content.rect.width-viewport.rect.width):(content.rect.height-viewport.rect.height));}}
 /// <summary>
 /// Vertical normalized position 1 is the top, so it is inverted to give pixels from the top.
 /// </summary>
 float Offset(float range){return(horizontal?horizontalNormalizedPosition:1f-verticalNormalizedPosition)*range;}
 /// <summary>
 /// Movements above these small tolerances mean something other than the wheel animation moved the
 /// content or resized it.
 /// </summary>
 bool ScrollPositionChanged(float range,float offset){return Mathf.Abs(range-_lastRange)>.1f||Mathf.Abs(offset-_lastApplied)>.25f;}
 public void SetContentHeight(float height)
 {
  // The height is never set below the viewport's, and the size is assigned only when it actually
  // differs.
  if(content==null || viewport==null)return;var size=content.sizeDelta;size.y=Mathf.Max(viewport.rect.height,height);if(content.sizeDelta!=size)content.sizeDelta=size;
 }
 public void SetContentWidth(float width)
 {
  if(content==null || viewport==null)return;var size=content.sizeDelta;size.x=Mathf.Max(viewport.rect.width,width);if(content.sizeDelta!=size)content.sizeDelta=size;
 }
 public void CancelWheel(){_wheelActive=false;_lastWheel=-10f;_speed=1f;StopMovement();}
 public override void OnBeginDrag(PointerEventData eventData){CancelWheel();base.OnBeginDrag(eventData);}
 public override void OnScroll(PointerEventData eventData)
 {
 if(!IsActive()||content==null||viewport==null)return;
 // When horizontal and sideways motion dominates, the negated x delta is used; otherwise y. A
 // positive value lowers the offset.
 float direction=horizontal && Mathf.Abs(eventData.scrollDelta.x)>Mathf.Abs(eventData.scrollDelta.y)?-eventData.scrollDelta.x:eventData.scrollDelta.y,range=Range;
 if(range<=0f || Mathf.Approximately(direction,0f))return;
 float now=Time.unscaledTime,sign=Mathf.Sign(direction),offset=Offset(range);
 // Outside movement during an animation resets the speed and target before this notch is applied.
 if(_wheelActive && ScrollPositionChanged(range,offset)) CancelWheel();
 bool sameBurst=now-_lastWheel<=BurstWindow && sign==_direction;
 float acceleration=MaximumSpeed>6f?2.5f:.85f;
 // With the default MaximumSpeed of 6, notches in the same direction within 0.2 s raise the speed
 // 1, 1.85, 2.7 and so on, capped at 6.
 _speed=sameBurst?Mathf.Min(MaximumSpeed,_speed+acceleration):1f;
 // Inside a burst the target builds on the previous target, so fast notches can run ahead of the
 // eased position. A new burst starts from the current offset.
 if(!_wheelActive || !sameBurst)_target=offset;
 // Example: a third notch with delta 1 and step 26 moves the target 26*2.7 = 70.2 px, clamped to
 // [0, range].
 _target=Mathf.Clamp(_target-sign*WheelStep*Mathf.Min(MaximumSpeed,_speed*Mathf.Clamp(Mathf.Abs(direction),1f,MaximumSpeed)),0f,range);
 _lastRange=range;_lastApplied=offset;
 // StopMovement removes ScrollRect inertia, and Use marks the event as consumed.
 _lastWheel=now;_direction=sign;_wheelActive=true;StopMovement();eventData.Use();
 }
 protected override void LateUpdate()
 {
 base.LateUpdate();if(!_wheelActive || !IsActive())return;
 float range=Range;if(range<=0f){CancelWheel();return;}
 float offset=Offset(range);
 if(ScrollPositionChanged(range,offset)){CancelWheel();return;}
 // Snapping waits 0.18 s after the last notch and leaves targets at either end untouched.
 bool settled=Time.unscaledTime-_lastWheel>=SettleDelay;
 float goal=_target;
 if(settled && goal>0f && goal<range)goal=SnapOffset(goal,range);
 // Each frame covers 1-e^(-22·dt) of the remaining distance, about 31% at 60 fps, so the speed
 // does not depend on frame rate.
 float next=Mathf.Lerp(offset,goal,1f-Mathf.Exp(-22f*Time.unscaledDeltaTime));
 if(Mathf.Abs(next-goal)<.1f)next=goal;
 if(horizontal)horizontalNormalizedPosition=next/range;else verticalNormalizedPosition=1f-next/range;
 // The offset is read back after the setter, so the next change check compares against what was
 // really applied.
 _lastApplied=Offset(range);if(settled && next==goal)_wheelActive=false;
 }
}
    /// <summary>
    /// While the left button holds an interactable slider, a tip above the handle shows the rounded
    /// value, formatted by FormatCaption when set. The rim switches to Pressed only once dragging
    /// begins. The tip hides on end of drag, release, a release detected in LateUpdate, or disable,
    /// and is destroyed along with this component.
    /// </summary>
    public sealed class NativeSliderFeedback : MonoBehaviour, IPointerDownHandler, IBeginDragHandler, IEndDragHandler, IPointerUpHandler
 { public Slider Slider; public NativeMarkerGraphic Face; public RectTransform Tip; public Text Caption; public System.Func<int,string> FormatCaption; public Color Idle,Pressed; bool _held; public void OnPointerDown(PointerEventData eventData){ if(eventData.button!=PointerEventData.InputButton.Left || Slider==null || !Slider.interactable)return; _held=true; Tip.SetAsLastSibling(); Tip.gameObject.SetActive(true); Refresh(); } public void OnBeginDrag(PointerEventData eventData){ if(_held && eventData.button==PointerEventData.InputButton.Left && Slider!=null && Slider.interactable)SetRim(Pressed); } public void OnEndDrag(PointerEventData eventData){ Clear(); } public void OnPointerUp(PointerEventData eventData){ Clear(); } void OnDisable(){ Clear(); } void OnDestroy(){ if(Tip!=null)UObject.Destroy(Tip.gameObject); } void LateUpdate(){ if(!_held)return; if(!Input.GetMouseButton(0) || Slider==null || !Slider.interactable){ Clear(); return; } Refresh(); } void Refresh(){ if(Tip==null || Slider==null || Slider.handleRect==null)return; int value=Mathf.RoundToInt(Slider.value); Caption.text=FormatCaption!=null?FormatCaption(value):value.ToString(); Tip.sizeDelta=new Vector2(Mathf.Ceil(Caption.preferredWidth)+12f,Tip.sizeDelta.y); Caption.rectTransform.sizeDelta=new Vector2(Tip.sizeDelta.x-6f,Tip.sizeDelta.y);
            var parent=Tip.parent as RectTransform;
            // The handle's centre is converted into the tip parent's space.
            Vector3 handle=parent.InverseTransformPoint(Slider.handleRect.TransformPoint(Slider.handleRect.rect.center));
            // Example: parent width 200, tip 40 and handle 190 px from the left give 170, which
            // clamps to 160 so the tip stays inside.
            float centerX=Mathf.Clamp(handle.x-parent.rect.xMin-Tip.rect.width/2f,0f,parent.rect.width-Tip.rect.width);
            // The vertical position is taken from the parent's top and raised by the tip height
            // plus 12 px.
            Tip.anchoredPosition=new Vector2(centerX,handle.y-parent.rect.yMax+Tip.rect.height+12f); }
 void SetRim(Color color){ if(Face==null)return; Face.Rim=color; Face.SetVerticesDirty(); }
 void Clear(){ _held=false; SetRim(Idle); if(Tip!=null)Tip.gameObject.SetActive(false); } }
 /// <summary>
 /// Shows Tip on pointer enter, follows Anchor every frame while it is visible, and hides it on
 /// exit or disable. Tip is destroyed with this component. The anchor is measured from the
 /// parent's top-left corner, where the tip is placed from. x keeps 8 px margins. y is the anchor
 /// plus 3 px plus the tip height, clamped between -parentHeight + tipHeight and 0.
 /// </summary>
 public sealed class HoverHint : MonoBehaviour, IPointerEnterHandler, IPointerExitHandler { public GameObject Tip; public RectTransform Anchor; public Text Label; public void SetText(string caption) { Label.text = caption; } public void SetFont(Font font) { UI.SetTextFont(Label, font); } void PositionTip() { if (Anchor == null || Tip == null) return; var rect = Tip.GetComponent<RectTransform>(); var parent = rect.parent as RectTransform; if (parent == null) return; Vector3 anchor = parent.InverseTransformPoint(Anchor.TransformPoint(Vector3.zero)) - new Vector3(parent.rect.xMin, parent.rect.yMax, 0f); float x = Mathf.Clamp(anchor.x, 8f, Mathf.Max(8f, parent.rect.width - rect.rect.width - 8f)); float y = Mathf.Clamp(anchor.y + 3f + rect.rect.height, -parent.rect.height + rect.rect.height, 0f); rect.anchoredPosition = new Vector2(x, y); } void LateUpdate() { if (Tip != null && Tip.activeSelf) PositionTip(); } public void OnPointerEnter(PointerEventData eventData) { if (Tip != null) { PositionTip(); Tip.transform.SetAsLastSibling(); Tip.SetActive(true); } } public void OnPointerExit(PointerEventData eventData) { if (Tip != null) Tip.SetActive(false); } void OnDisable() { if (Tip != null) Tip.SetActive(false); } void OnDestroy() { if (Tip != null) UObject.Destroy(Tip); } }
 /// <summary>
 /// The sine wave runs from 0 to 1 at Speed cycles per unscaled second: 1.6 gives a 0.625 s period.
 /// ApplyAt sets the colour for any given time.
 /// </summary>
 public sealed class NativePulseGraphic : MonoBehaviour{ public Graphic Target; public Color BaseColor=Color.white,PulseColor=Color.white; public float Speed=1.6f; void Update(){ApplyAt(Time.unscaledTime);} public void ApplyAt(float time){if(Target==null)return;float wave=(Mathf.Sin(time*Speed*Mathf.PI*2)+1)*.5f;Target.color=Color.Lerp(BaseColor,PulseColor,wave);} }
 /// <summary>
 /// The original method still runs, but its result is replaced with false while UI.WindowOpen is
 /// set.
 /// </summary>
 [HarmonyPatch(typeof(Player), "TakeInput")] static class WindowInputGuard { [HarmonyPostfix] static void Postfix(ref bool __result) { if (UI.WindowOpen) __result = false; } }
 /// <summary>
 /// Only calls with look set are blocked, and only while UI.WindowCameraGuarded is set.
 /// </summary>
 [HarmonyPatch(typeof(PlayerController), "TakeInput", new System.Type[] { typeof(bool) })] static class WindowLookGuard { [HarmonyPostfix] static void Postfix(bool look, ref bool __result) { if (look && UI.WindowCameraGuarded) __result = false; } }
 /// <summary>
 /// UpdateCamera is skipped, but the shake still decays by dt so a stored shake does not replay
 /// later.
 /// </summary>
 [HarmonyPatch(typeof(GameCamera), "UpdateCamera", new System.Type[] { typeof(float) })] static class WindowCameraGuard { [HarmonyPrefix] static bool Prefix(float dt, ref float ___m_shakeIntensity) { if (!UI.WindowCameraGuarded) return true; ___m_shakeIntensity = Mathf.Max(0f, ___m_shakeIntensity - dt); return false; } }
 /// <summary>
 /// Each frame unlocks and shows the cursor in place of the game's capture logic.
 /// </summary>
 [HarmonyPatch(typeof(GameCamera), "UpdateMouseCapture")] static class WindowCursorGuard { [HarmonyPrefix] static bool Prefix() { if (!UI.WindowOpen) return true; Cursor.lockState = CursorLockMode.None; Cursor.visible = true; return false; } }
 /// <summary>
 /// The menu update is skipped, and Escape is routed to UI.CloseActiveWindow.
 /// </summary>
 [HarmonyPatch(typeof(Menu), "Update")] static class WindowEscapeGuard { [HarmonyPrefix] static bool Prefix() { if (!UI.WindowOpen) return true; if (Input.GetKeyDown(KeyCode.Escape)) UI.CloseActiveWindow(); return false; } }
}
