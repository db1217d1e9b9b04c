using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class GAPStage : MonoBehaviour
{
    public static GAPStage Instance { get; set; }

    public float InFocusIntensity = 1.0f;
    public float OutOfFocusIntensity = 0.6f;
    public float FocusChangeTime = 0.3f;
    public float OutlineChangeTime = 0.5f;

    public CanvasGroup BlackDialogRegion;
    private bool _dialogRegionVisible = false;

    // this is cached @ runtime by GAPStage
    private Fungus.Character[] _characterDefinitions;

    // the current speaking actor - set from lua, and later on used by GAPDialogueLevel
    private string _currentDialogActor; 

    // the current characters in the spotlight
    private List<string> _currentSpotlightCharacters;

    // This is our collection of stage areas, set by the start function, found in the scene
    private Dictionary<string, GAPStageArea> _stageAreas = new Dictionary<string, GAPStageArea>();

    // map: ActorName -> ActorOverrides
    private Dictionary<string, GAPActorValues> _actorOverrides = new Dictionary<string, GAPActorValues>();  // Map(ActorName, Map(var_name, var_val))


    #region public interface to class getters and setters

    // this is used in our lua dialogue callback
    public string CurrentDialogActor
    {
        get { return _currentDialogActor; }
    }

    private bool TryGetOverride(string actorName, string valueName, out float res)
    {
        res = 0;
        GAPActorValues actorVals;
        if (_actorOverrides.TryGetValue(actorName, out actorVals)) {
            return actorVals.TryGetValue(valueName, out res);
        }
        return false;
    }

    private bool TryGetOverride(string actorName, string valueName, out int res)
    {
        res = 0;
        GAPActorValues actorVals;
        if (_actorOverrides.TryGetValue(actorName, out actorVals)) {
            return actorVals.TryGetValue(valueName, out res);
        }
        return false;
    }

    private bool TryGetOverride(string actorName, string valueName, out string res)
    {
        res = null;
        GAPActorValues actorVals;
        if (_actorOverrides.TryGetValue(actorName, out actorVals)) {
            return actorVals.TryGetValue(valueName, out res);
        }
        return false;
    }

    private bool TryGetOverride(string actorName, string valueName, out bool res)
    {
        res = false;
        GAPActorValues actorVals;
        if (_actorOverrides.TryGetValue(actorName, out actorVals)) {
            return actorVals.TryGetValue(valueName, out res);
        }
        return false;
    }

    /// <summary>
    /// Unlike the other overloads, a miss returns white rather than a zero value, so a colour that
    /// has no override multiplies as untinted.
    /// </summary>
    private bool TryGetOverride(string actorName, string valueName, out Color res)
    {      
        GAPActorValues actorVals;
        if (_actorOverrides.TryGetValue(actorName, out actorVals)) {
            return actorVals.TryGetValue(valueName, out res);
        }
        res = Color.white;
        return false;
    }

    private GAPActorValues GetOrMakeActorValues(string actorName)
    {
        if (_actorOverrides.ContainsKey(actorName)) {
            return _actorOverrides[actorName];
        }
       
        GAPActorValues v = new GAPActorValues();
        _actorOverrides[actorName] = v;
        return v;
    }

    private void SetOverride(string actorName, string valueName, float val)
    {
        GAPActorValues v = GetOrMakeActorValues(actorName);
        v.SetValue(valueName, val);
    }

    private void SetOverride(string actorName, string valueName, int val)
    {
        GAPActorValues v = GetOrMakeActorValues(actorName);
        v.SetValue(valueName, val);
    }

    private void SetOverride(string actorName, string valueName, bool val)
    {
        GAPActorValues v = GetOrMakeActorValues(actorName);
        v.SetValue(valueName, val);
    }

    private void SetOverride(string actorName, string valueName, string val)
    {
        GAPActorValues v = GetOrMakeActorValues(actorName);
        v.SetValue(valueName, val);
    }

    private void SetOverride(string actorName, string valueName, Color val)
    {
        GAPActorValues v = GetOrMakeActorValues(actorName);
        v.SetValue(valueName, val);
    }

    public float GetUserFloat(string actorName, string variableName, float defaultReturn = 0)
    {
        float ret = defaultReturn;
        float storedValue;
        if (TryGetOverride(actorName, variableName, out storedValue))
        {
            // A stored override takes priority over defaultReturn, even when the stored value is
            // 0.
            ret = storedValue;
        }
        return ret;
    }    

    public void SetUserFloat(string actorName, string valueName, float f) {
        SetOverride(actorName, valueName, f);
    }

    public bool IsOverridden(string actorName, string valueName) {
        if (_actorOverrides.ContainsKey(actorName)) {
            GAPActorValues  actorValues = _actorOverrides[actorName];
            if (actorValues.ContainsValue(valueName)) {
                return true;
            }
        }
        return false;
    }

    public void ResetOverride(string actorName, string valueName) {
        if (_actorOverrides.ContainsKey(actorName)) {
            GAPActorValues  actorValues = _actorOverrides[actorName];
            actorValues.RemoveValue(valueName);
        }
    }

    public void ResetOverrides(string actorName) {
        if (_actorOverrides.ContainsKey(actorName)) {
            _actorOverrides.Remove(actorName);
        }
    }

    // same as reset target but highlights a subset of a character
    public void ResetTargetMark(string actorName) {
        ResetOverride(actorName, "TargetMark");
    }

    // we can override character images via lua
    public void ResetPortrait(string actorName) {
        ResetOverride(actorName, "Portrait");
    }

    // re-init the layering order for the character (layering order is actually the same as scale)
    public void ResetOrder(string actorName) {
        ResetOverride(actorName, "Order");
    }

    // additional scaling we can apply
    public void ResetScale(string actorName) {
        ResetOverride(actorName, "Scale");
    }

    // reset the color of the image
    public void ResetColor(string actorName) {
        ResetOverride(actorName, "Color");
    }

    // reset the fade of the image
    public void ResetAlpha(string actorName) {
        ResetOverride(actorName, "Alpha");
    }

    // flipping the sprite horizontally
    public void ResetFlip(string actorName) {
        ResetOverride(actorName, "FlipX");
    }
    #endregion


    #region scene setup and tear down + Start() update
    void Awake()
    {
        Instance = this;
    }

    void Start()
    {
        // Stage areas are keyed by GameObject name, so two areas with the same name leave only the
        // last one found.
        _stageAreas.Clear();
        GAPStageArea[] results = FindObjectsOfType<GAPStageArea>();
        foreach (GAPStageArea r in results)
        {
            _stageAreas[r.gameObject.name] = r;
        }
    }

    void OnDestroy()
    {
        Instance = null;
    }
    #endregion

    public void Init()
    {
        _currentDialogActor = null;
        _currentSpotlightCharacters = null;
        // Clearing overrides here means any Target, Portrait or Scale set before Init is lost.
        _actorOverrides.Clear();
        StopAllCoroutines();

        BlackDialogRegion.alpha = 0;

        // so we can ready lua don't get the enumerator
        _characterDefinitions = FindObjectsOfType<Fungus.Character>();

        foreach(KeyValuePair<string, GAPStageArea> item in _stageAreas)
        {
            item.Value.Init();
        }

    }

    // set our stage scale up to allow for camera scaling
    public void Update()
    {
        // Stage scale follows camera zoom: a default size of 5 with a current size of 10 gives a
        // scale of 2, so portraits keep the same size on screen.
        Camera cam = GAPCameraController.Instance.GameCamera;
        float def = GAPCameraController.Instance.DefaultCameraSize;
        float cur = cam.orthographicSize;
        float scale = cur / def;
        transform.localScale = new Vector3(scale, scale, 1);
    }

    // have we exited all sprites from the stage?
    public bool IsStageClear()
    {
        int count = 0;
        foreach (KeyValuePair<string, GAPStageArea> item in _stageAreas)
        {
            count += item.Value.GetActorCount();
        }
        return count == 0;
    }

    public void ClearActors()
    {
        foreach(KeyValuePair<string, GAPStageArea> item in _stageAreas)
        {
            item.Value.ClearActors();
        }
    }

    #region setting up actors (make, sprite swap, alpha, scale, color, etc)
    public void SetDialogActor(string actorName, string trackObjectName, string displayName)
    {
        if (actorName == null)
        {
            Debug.LogError("actorName was null");
            return;
        }
        _currentDialogActor = actorName;
        Fungus.Character c = GetCharacter(actorName);
        if (c == null)
        {
            return;
        }
        GAPDialogue.Instance.SetCharacter(c, trackObjectName, displayName);
    }

    private GAPStageArea GetStageArea(string stageAreaName)
    {
        if (_stageAreas == null) {
            Debug.LogError("_stageAreas not initialised");
            return null;
        }

        GAPStageArea stage = null;
        _stageAreas.TryGetValue(stageAreaName, out stage);
        if (stage == null) {
            Debug.LogError("Stage area not found: " + stageAreaName);
        }
        return stage;
    }

    public bool TryGetActor(GAPStageArea s, string actorName, out GAPActor actor, bool warn = true)
    {
        return s.TryGetActor(actorName, out actor, warn);
    }

    // using the singleton - designed to be used internally 
    public bool TryGetActor(string actorName, out GAPActor actor, bool warn = true)
    {
        foreach (KeyValuePair<string, GAPStageArea> item in _stageAreas)
        {
            if (item.Value.TryGetActor(actorName, out actor, false))
            {
                return true;
            }
        }
        
        if (warn) {
            Debug.LogError("Unable to find actor on any stage area: " + actorName);
        }

        actor = null;
        return false;
    }

    // used for lua actions that need to know the target mark name (which will store the xy value) 
    // this defines the name of the target
    public bool TryGetTargetMark(string actorName, out string mark)
    {
        if (!TryGetOverride(actorName, "TargetMark", out mark))
        {
            Debug.LogError("TargetMark hasn't been set for actor: " + actorName);
            return false;
        }
        return true;
    }

    // used for lua actions that need to know the target mark name (which will store the xy value) 
    // this defines an offset on the position of the target (mostly useful for smaller sprites)
    public bool TryGetTargetOffset(string actorName, out float xOffset)
    {
        if (!TryGetOverride(actorName, "TargetXOffset", out xOffset))
        {
            Debug.LogError("TargetXOffset hasn't been set for actor: " + actorName);
            return false;
        }
        return true;
    }

    // define all the characters we want to highlight with an outlien 
    public void SetSpotlight(string[] actorNames)
    {
        if (actorNames == null) {
            // A null argument empties the spotlight, so every actor below gets the out-of-focus
            // intensity and no outline.
            if (_currentSpotlightCharacters != null) {
                _currentSpotlightCharacters.Clear();
            }
        } else {
            // The list is copied, so changes the caller makes to the array later do not move the
            // spotlight.
            _currentSpotlightCharacters = new List<string>(actorNames);
        }

        // change the color alpha of all the items in the stage to change focus, and show our newly focussed one with an outline
        foreach (KeyValuePair<string, GAPStageArea> item in _stageAreas) {
            foreach (KeyValuePair<string, GAPActor> actorEntry in item.Value.Actors) {
                GAPActor actor = actorEntry.Value;
                Color baseColor = Color.white;

                // things are different when outside a dialogue situation - 
                // well because we only want the focus from spot lighting and not the stuff where pics are darkened / lightened, keeping it consistent across all layers
                Color alphaColor;
                if (TryGetOverride(actorEntry.Key, "Color", out alphaColor))
                {
                    baseColor = alphaColor;
                }

                float intensity = OutOfFocusIntensity;
                if (IsInSpotlight(actorEntry.Key)) {
                    intensity = InFocusIntensity;
                    actor.FadeOutline(1.0f, OutlineChangeTime);
                } else {
                    actor.FadeOutline(0.0f, OutlineChangeTime);
                }
            
               // Focus is applied by scaling RGB only; alpha is forced to 1 here, so any alpha set
               // through ActorColor is replaced on the next spotlight change.
               actor.BaseColor(new Color(baseColor.r * intensity, baseColor.g * intensity, baseColor.b * intensity, 1.0f), FocusChangeTime);
            }
        }
    }
    
    // pose that character in the swappable layer
    public void Portrait(string actorName, string portraitName) {
        if (actorName == null)
        {
            Debug.LogError("actorName is null");
            return;
        }
        if (portraitName == null)
        {
            Debug.LogError("portraitName is null");
            return;
        }

        // The override is stored before any actor is looked up, so an actor that has not entered
        // yet picks up this portrait in Enter.
        SetOverride(actorName, "Portrait", portraitName);

        // and if we have an actor, change the sprite, otherwise we rely on our reset override functionality
        foreach (KeyValuePair<string, GAPStageArea> item in _stageAreas) {
            GAPActor actor;
            if (TryGetActor(item.Value, actorName, out actor, false))
            {
                ChangePortrait(actor, portraitName);
            }
        }
    }

    // reusable function for changing the portrait of a character
    private void ChangePortrait(GAPActor actor, string portraitName)
    {
        Sprite spriteToUse = actor.CharacterInfo.GetPortrait(portraitName);      
        if (spriteToUse == null)
        {
            Debug.LogError("Didn't find portrait in fungus character definition, will not change portrait: " + portraitName);
            return;
        }
        actor.SetSprite(spriteToUse);
        // An outline sprite is optional and is looked up under the portrait name plus "_outline";
        // if none is found, the previous outline stays.
        Sprite outlineToUse = actor.CharacterInfo.GetOutline(portraitName + "_outline");
        if (outlineToUse != null) {
            actor.SetOutlineSprite(outlineToUse);
        }
    }

    // put the actor in a certain drawing order in whatever stage they're in
    public void Order(string actorName, int sortingOrder) {
        // Stored as an override so MoveCore and Enter leave this order alone and do not use the
        // mark's order instead.
        SetOverride(actorName, "Order", sortingOrder);
        GAPActor actor;
        if (TryGetActor(actorName, out actor, false))
        {
            actor.SetSortingOrder(sortingOrder);
        }
    }

    // color the sprite
    public void ActorColor(string actorName, float r, float g, float b, float a, float duration = 0.0f) {
        SetOverride(actorName, "Color", new Color(r, g, b, a));
        GAPActor actor;
        if (TryGetActor(actorName, out actor, false))
        {
            // Intensity is multiplied into the stored colour, so r 1.0 off-spotlight with the
            // default 0.6 draws at 0.6.
            float intensity = OutOfFocusIntensity;
            if (IsInSpotlight(actorName)) {
                intensity = InFocusIntensity;
            }
            actor.BaseColor(new Color(r * intensity, g * intensity, b * intensity, a), duration);
        }
    }

    // set the mark the actor will be placed on
    public void Target(string stageAreaName, string actorName, string targetMark) {
        // Only stores the mark; nothing moves until Move or Enter reads it, and stageAreaName is
        // not used here.
        SetOverride(actorName, "TargetMark", targetMark);
    }
    
    public void TargetOffset(string stageAreaName, string actorName, float xOffset = 0.0f) {
        SetOverride(actorName, "TargetXOffset", xOffset);
    }

    private bool IsInSpotlight(string actorName) {
        if (_currentSpotlightCharacters == null) {
            return false;
        }
        return _currentSpotlightCharacters.Contains(actorName);
    }
     #endregion

    #region moving actors (enter, exit, scale,  etc)
    private void MoveCore(GAPStageArea stage, string actorName, GAPActor actor, float duration, bool setOrderAtStart) {
        string targetMark;
        // Both TargetMark and TargetXOffset must have been set for the actor, otherwise the move
        // is abandoned with an error logged.
        if (!TryGetTargetMark(actorName, out targetMark)) {
            return;
        }
        float xOffset;
        if (!TryGetTargetOffset(actorName, out xOffset)) {
            return;
        }

        // An explicit Scale override wins over the mark's scale.
        if (!IsOverridden(actorName, "Scale")) {
            float markScale = stage.GetScaleFromActiveMarks(targetMark);
            actor.Scale(markScale, duration);
        }

        // If Order is overridden, the actor's current sorting order is passed to Move unchanged.
        int markOrder = actor.GetSortingOrder();
        if (!IsOverridden(actorName, "Order")) {  
            markOrder = stage.GetOrderFromActiveMarks(targetMark);
            if (setOrderAtStart) {
                actor.SetSortingOrder(markOrder);
            }
        }

        // Setting CancelExit tells any exit coroutine still waiting on this actor to skip its
        // cleanup, so a re-entered actor is not removed.
        actor.CancelExit = true;

        Vector3 pos = stage.GetPositionFromActiveMarks(targetMark);
        pos = new Vector3(pos.x + xOffset, pos.y, pos.z); 

        actor.Move(pos, markOrder, duration);
    }

    public void Move(string stageAreaName, string actorName, float duration, bool setOrderAtStart = true) {
        GAPStageArea stage = GetStageArea(stageAreaName);
        if (!stage) {
            return;
        }
        GAPActor actor;
        if (!TryGetActor(stage, actorName, out actor))
        {
            return;
        }
        MoveCore(stage, actorName, actor, duration, setOrderAtStart);
    }

    public IEnumerator DoMove(string stageAreaName, string actorName, float duration, bool setOrderAtStart = true)
    {
        GAPStageArea stage = GetStageArea(stageAreaName);
        if (!stage) {
            yield break;
        }
        GAPActor actor;
        if (!TryGetActor(stage, actorName, out actor))
        {
            yield break;
        }
        MoveCore(stage, actorName, actor, duration, setOrderAtStart);
        // Waits for the actor's own move to finish so scripts can block on it.
        while(actor.MoveActive) {
            yield return null;
        }
    }

    // fade a sprite in or out
    public void Fade(string actorName, float alpha, float duration = 0) {
        
        // The alpha is saved first so an actor entering later starts at this fade.
        SetOverride(actorName, "Alpha", alpha);
        GAPActor actor;
        if (TryGetActor(actorName, out actor, false))
        {
            actor.Fade(alpha, duration);
        }
    }

    public IEnumerator DoFade(string actorName, float alpha, float duration) {
        SetOverride(actorName, "Alpha", alpha);
        GAPActor actor;
        if (TryGetActor(actorName, out actor, false)) {
            actor.Fade(alpha, duration);
            while(actor.FadeActive) {
                yield return null;
            }
        }
    }

    // scale up or down a character
    public void Scale(string stageAreaName, string actorName, float targetScale, float duration = 0) {
        // The scale override is recorded even when the stage area lookup then fails.
        SetOverride(actorName, "Scale", targetScale);  

        GAPStageArea stage = GetStageArea(stageAreaName);
        if (!stage) {
            return;
        }

        GAPActor actor;
        if (TryGetActor(stage, actorName, out actor, false))
        {
            actor.Scale(targetScale, duration);
        }
    }

    public void Flip(string actorName, bool state) {
        SetOverride(actorName, "FlipX", state);
        GAPActor actor;
        if (TryGetActor(actorName, out actor, false))
        {
            actor.Flip(state);
        }
    }

    // stage currently has a grid of static areas for characters to reside in, these alter the group behaviour
    public void SetArrangementGroup(string stageAreaName, string groupName) {
        GAPStageArea stage = GetStageArea(stageAreaName);
        if (!stage) {
            return;
        }
        stage.ArrangementGroup = groupName;
    }

    public void SetArrangement(string stageAreaName, string arrangement) {
        GAPStageArea stage = GetStageArea(stageAreaName);
        if (!stage) {
            return;
        }
        stage.SetArrangement(arrangement);
    }

    #region enter/exit the stage (fade and move)
    // enter a stage with a literally a copy/paste of the charater that exists (or make a new instance of the character)
    public void Enter(string stageAreaName, string actorName) {
        GAPStageArea stage = GetStageArea(stageAreaName);
        if (!stage) {
            return;
        }
       
        string targetMark;
        if (!TryGetTargetMark(actorName, out targetMark)) {
            return;
        }
        float xOffset;
        if (!TryGetTargetOffset(actorName, out xOffset)) {
            return;
        }

        GAPActor actor = null;
        bool mightCreateNewActor = false;
        // An actor already on this stage is reused as it is; only a newly made one gets the stored
        // scale and alpha reset below.
        if (stage.Actors.ContainsKey(actorName)) {
            actor = stage.Actors[actorName];
            // keeps an actor whose exit is still running on the stage
            actor.CancelExit = true;
        } else {
            // do this so we don't flick back to the next position in case the scale and move are done asynchronously
            Vector3 pos = stage.GetPositionFromActiveMarks(targetMark);
            pos = new Vector3(pos.x + xOffset, pos.y, pos.z);      
            actor = stage.MakeActor(actorName, pos);
            mightCreateNewActor = true;
        }


        bool inSpotlight = IsInSpotlight(actorName);
        if (inSpotlight) {
            actor.FadeOutline(1.0f, OutlineChangeTime);
        } else {
            actor.FadeOutline(0.0f, OutlineChangeTime);
        }

        // change their pose if we've specified a new one
        string portraitReset;
        if (TryGetOverride(actorName, "Portrait", out portraitReset))
        {
            ChangePortrait(actor, portraitReset);
        }
            
        Color newColor = Color.white;
        Color alphaColor;
        if (TryGetOverride(actorName, "Color", out alphaColor))
        {
            newColor = alphaColor;
        }
        float intensity = OutOfFocusIntensity;
        if (inSpotlight) {
            intensity = InFocusIntensity;
        }
        // Entry colour always has alpha 1; transparency is handled separately through Fade.
        actor.BaseColor(new Color(newColor.r * intensity, newColor.g * intensity, newColor.b * intensity, 1.0f), 0);


        // reset their scale (we do it here cause if we're retargetting to new marks with a new scale, we don't want to overwrite it with the default value)
        float scaleReset;
        if (mightCreateNewActor)
        {
            // if our actor has a scale reset, set it to that, otherwise, set it to the default for the current mark
            if (TryGetOverride(actorName, "Scale", out scaleReset))
            {
                actor.Scale(scaleReset, 0);
            }
            else
            {
                actor.Scale(stage.GetScaleFromActiveMarks(targetMark), 0);
            }
        }
            
        // reset their fade
        float fadeReset;
        if (mightCreateNewActor) 
        {
            // if our actor has a fade reset, set it to that, otherwise, make it fully visible
            if (TryGetOverride(actorName, "Alpha", out fadeReset))
            {
                actor.Fade(fadeReset, 0);
            }
            else
            {
                actor.Fade(1.0f, 0);
            }
        }

        // if our actor has a layering reset, set it to that, otherwise, set it to the default for the current mark
        int orderReset;
        // Unlike scale and alpha, sorting order is reapplied on every Enter, including for reused
        // actors.
        if (TryGetOverride(actorName, "Order", out orderReset))
        {
            actor.SetSortingOrder(orderReset);
        }
        else
        {
            actor.SetSortingOrder(stage.GetOrderFromActiveMarks(targetMark));
        }

        // and flip him around if we need to
        bool flipReset;
        if (TryGetOverride(actorName, "FlipX", out flipReset))
        {
            actor.Flip(flipReset);
        }
    }
    
    // exit a stage by moving them off camera
    public void MoveExit(string stageAreaName, string actorName, float duration) {
        GAPStageArea stage = GetStageArea(stageAreaName);
        if (!stage) {
            return;
        }

        GAPActor actor;
        if (!TryGetActor(stage, actorName, out actor))
        {
            return;
        }
        // Runs on the actor, so the exit ends if the actor is destroyed rather than when the stage
        // is.
        actor.StartCoroutine(DoMoveExit(stageAreaName, actorName, duration));
    }

    public IEnumerator DoMoveExit(string stageAreaName, string actorName, float duration)
    {
        GAPStageArea stage = GetStageArea(stageAreaName);
        if (!stage) {
            yield break;
        }
        GAPActor actor;
        if (!TryGetActor(stage, actorName, out actor))
        {
            yield break;
        }

        // Cleared before moving so that only a later Move or Enter during the exit can keep the
        // actor.
        actor.CancelExit = false;

        float xOffset;
        if (!TryGetTargetOffset(actorName, out xOffset))
        {
            yield break;
        }

        Vector3 to_pos = actor.transform.localPosition;
        // The exit target is the current position shifted by TargetXOffset, so an offset of 0
        // produces a move in place.
        to_pos = new Vector3(to_pos.x + xOffset, to_pos.y, to_pos.z);
        actor.Move(to_pos, actor.GetSortingOrder(), duration);     

        // stay here until the exit has finished before we release and clear our overrides
        while(actor.MoveActive) {
            yield return null;
        } 
        if (!actor.CancelExit) {
            // if another Move(Enter()) call has cancelled this coroutine then return, otherwise do the cleanup
            ResetOverrides(actorName);
            stage.ClearActor(actorName);
        }
    }

    // exit a stage by fading them off stage
    public void FadeExit(string stageAreaName, string actorName, float duration) {
        GAPStageArea stage = GetStageArea(stageAreaName);
        if (!stage) {
            return;
        }

        GAPActor actor;
        if (!TryGetActor(stage, actorName, out actor))
        {
            return;
        }

        actor.StartCoroutine(DoFadeExit(stageAreaName, actorName, duration));
    }

    public IEnumerator DoFadeExit(string stageAreaName, string actorName, float duration)
    {
        GAPStageArea stage = GetStageArea(stageAreaName);
        if (!stage) {
            yield break;
        }
        GAPActor actor;
        if (!TryGetActor(stage, actorName, out actor))
        {
            yield break;
        }

        actor.CancelExit = false;

        // Waits on FadeActive rather than MoveActive, so a Move started during the fade does not
        // delay the cleanup.
        actor.Fade(0, duration);

         // stay here until the exit has finished before we release and clear our overrides
        while(actor.FadeActive) {
            yield return null;
        } 
        if (!actor.CancelExit) {
            // if another Move(Enter()) call has cancelled this coroutine then return, otherwise do the cleanup
            ResetOverrides(actorName);
            stage.ClearActor(actorName);
        }
    }
    #endregion
    #endregion

    #region Utility methods

    // Get the Actor Character info from the list of prefabs
    public Fungus.Character GetCharacter(string characterName)
    {
        if (_characterDefinitions == null)
        {
            Debug.LogError("_characterDefinitions is null - GAPLevel component has not finished loading - please don't invoke lua script before then.");
            return null;
        }

        foreach (Fungus.Character c in _characterDefinitions)
        {
            // Matches the GameObject name of the Fungus character and returns the first match.
            if (c.name == characterName)
            {
                return c;
            }
        }
        Debug.LogError("Unable to find character of name: " + characterName);
        return null;
    }

    public IEnumerator ShowBlackDialogRegion(float duration)
    {
        // Marked visible before the fade starts, so the region counts as shown while it is still
        // fading in.
        _dialogRegionVisible = true;
        if (BlackDialogRegion == null)
        {
            Debug.LogError("BlackDialogRetion is null");
            yield break;
        }
        yield return StartCoroutine(DoCanvasFade(BlackDialogRegion, 1, duration));
    }

    public IEnumerator HideBlackDialogRegion(float duration)
    {
        if (BlackDialogRegion == null)
        {
            Debug.LogError("BlackDialogRetion is null");
            _dialogRegionVisible = false;
            yield break;
        }
        yield return StartCoroutine(DoCanvasFade(BlackDialogRegion, 0, duration));
        // Marked hidden only after the fade ends, so it still counts as visible while fading out.
        _dialogRegionVisible = false;
    }

    public bool IsDialogRegionVisible()
    {
        return _dialogRegionVisible;
    }

    public IEnumerator DoCanvasFade(CanvasGroup canvas, float endA, float duration)
    {
        // A zero or negative duration sets the alpha at once, which avoids a divide by zero.
        if (duration <= 0)
        {
            canvas.alpha = endA;
        }
        else
        {
            float t = 0;
            float startA = canvas.alpha;
            while (t <= duration)
            {
                // SmoothStep eases both ends; at t halfway through the duration it gives 0.5, but
                // at a quarter it gives about 0.16.
                canvas.alpha = Mathf.Lerp(startA, endA, Mathf.SmoothStep(0f , 1f, t / duration));
                t += Time.deltaTime;
                yield return null;
            }
            canvas.alpha = endA;
        }
    }

    #endregion
}
