/*
 * Keeps the actors placed on a stage and answers lookups against the marks and arrangements
 * parented under it. MakeActor builds each actor from a character definition fetched through
 * GAPStage.Instance and stores it in Actors. ClearActor and ClearActors remove entries and destroy
 * their objects. SetArrangement activates one child GAPStageArrangement by name, deactivates the
 * rest and repositions the marks. The mark lookups search only active marks, so their results
 * depend on the current arrangement. Init must run before SetArrangement, because it collects the
 * arrangement list and resets the group prefix.
 */
using System.Collections.Generic;
using UnityEngine;

[ExecuteInEditMode]
public class GAPStageArea : MonoBehaviour
{
    /// <summary>
    /// Every GAPStageArrangement child, inactive ones included, gathered by Init; SetArrangement
    /// iterates it and needs Init to have filled it.
    /// </summary>
    private GAPStageArrangement[] _arrangements;

    /// <summary>
    /// Prefix for arrangement names; null means "Default" is used, e.g. group "Night" with
    /// arrangement "Wide" looks for "NightWide", with no group "DefaultWide".
    /// </summary>
    private string _arrangementGroup;
    public string ArrangementGroup { set => _arrangementGroup = value; }

    /// <summary>
    /// Keyed by the character definition's name, which is also the actor GameObject's name.
    /// </summary>
    public Dictionary<string, GAPActor> Actors = new Dictionary<string, GAPActor>();

    public void Init()
    {
        // Leftover actors from an earlier scene are destroyed here rather than carried over.
        if(Actors.Count > 0)
        {
            Debug.LogWarning("There are still some active actors! Please remember to remove them.");
            ClearActors();
        }

        _arrangementGroup = null;
        _arrangements = GetComponentsInChildren<GAPStageArrangement>(true);
    }

    public int GetActorCount()
    {
        return Actors.Count;
    }

    public bool TryGetActor(string actorName, out GAPActor actor, bool warn = true)
    {
        if(!Actors.TryGetValue(actorName, out actor))
        {
            if(warn)
                Debug.LogError("Didn't find actor: " + actorName);

            return false;
        }

        return true;
    }

    public void ClearActors()
    {
        // Null checks skip entries whose GameObject was already destroyed elsewhere, since
        // destroyed Unity objects compare equal to null.
        foreach(var a in Actors)
        {
            if(a.Value != null)
            {
                a.Value.StopAllCoroutines();
                Destroy(a.Value.gameObject);
            }
        }

        Actors.Clear();
    }

    public void ClearActor(string actorName)
    {
        if(!Actors.TryGetValue(actorName, out var a))
        {
            Debug.LogError("Didn't find actor: " + actorName);
            return;
        }

        Actors.Remove(actorName);
        a.StopAllCoroutines();
        Destroy(a.gameObject);
    }

    /// <summary>
    /// GetComponentsInChildren without includeInactive skips marks in hidden arrangements; the
    /// first active mark whose GameObject name matches wins, and it is re-placed against the camera
    /// before its position is read.
    /// </summary>
    public Vector3 GetPositionFromActiveMarks(string name)
    {
        if(name == null)
        {
            Debug.LogError("Mark name is null");
            return Vector3.zero;
        }

        GAPStageMark[] marks = GetComponentsInChildren<GAPStageMark>();

        foreach(var m in marks)
        {
            if(m.gameObject.name == name)
                return m.GetMarkAsLocalPosition();
        }

        Debug.LogError("Mark not found: " + name);
        return Vector3.zero;
    }

    /// <summary>
    /// Same search as GetPositionFromActiveMarks; a missing mark yields order 0.
    /// </summary>
    public int GetOrderFromActiveMarks(string name)
    {
        if(name == null)
        {
            Debug.LogError("Mark name is null");
            return 0;
        }

        GAPStageMark[] marks = GetComponentsInChildren<GAPStageMark>();

        foreach(var m in marks)
        {
            if(m.gameObject.name == name)
                return m.SortOrder;
        }

        Debug.LogError("Mark not found: " + name);
        return 0;
    }

    /// <summary>
    /// A missing mark yields 1 so callers scaling by the result leave sizes unchanged.
    /// </summary>
    public float GetScaleFromActiveMarks(string name)
    {
        if(name == null)
        {
            Debug.LogError("Mark name is null");
            return 1;
        }

        GAPStageMark[] marks = GetComponentsInChildren<GAPStageMark>();

        foreach(var m in marks)
        {
            if(m.gameObject.name == name)
                return m.transform.localScale.y;
        }

        Debug.LogError("Mark not found: " + name);
        return 1;
    }

    public void SetArrangement(string arrangement)
    {
        string toGet = "Default" + arrangement;
        if(_arrangementGroup != null)
        {
            toGet = _arrangementGroup + arrangement;
        }

        bool found = false;

        // Every non-matching arrangement is switched off; if several share the target name, all of
        // them stay active.
        foreach(var arr in _arrangements)
        {
            if(arr.gameObject.name == toGet)
            {
                found = true;
                if(!arr.gameObject.activeInHierarchy)
                    arr.gameObject.SetActive(true);
            }
            else
            {
                arr.gameObject.SetActive(false);
            }
        }

        // Runs after the activation pass so marks that just became visible are placed against the
        // current camera; still-hidden marks are not found and keep their old positions.
        var marks = GetComponentsInChildren<GAPStageMark>();
        foreach(var m in marks)
        {
            m.SetPositionRelativeToScreen();
        }

        // With no match every arrangement has already been deactivated above.
        if(!found)
            Debug.LogError("Didn't find arrangement named: " + toGet);
    }

    /// <summary>
    /// A duplicate name returns the existing actor; a missing character or empty portrait list
    /// returns null. The actor is built from the first portrait plus a child outline renderer, both
    /// on the "Characters" sorting layer.
    /// </summary>
    public GAPActor MakeActor(string actorName, Vector3 position)
    {
        if(Actors.ContainsKey(actorName))
        {
            Debug.LogError("Actor already added: " + actorName);
            return Actors[actorName];
        }

        var characterInfo = GAPStage.Instance.GetCharacter(actorName);

        if(characterInfo == null)
            return null;

        if(characterInfo.Portraits == null || characterInfo.Portraits.Count <= 0)
        {
            Debug.LogError("No portraits found on this Fungus Character definition. Set some up.");
            return null;
        }

        var go = new GameObject(characterInfo.name);

        // Parenting before setting localPosition makes the position relative to the stage area.
        go.transform.parent = this.transform;
        go.transform.localPosition = position;
        var renderer = go.AddComponent<SpriteRenderer>();
        renderer.sortingLayerName = "Characters";
        renderer.sprite = characterInfo.Portraits[0];

        if(renderer.sprite == null)
        {
            Debug.LogError("Sprite is missing from portrait. Has the file been recently deleted? Please re-setup.");
        }

        var outlineGO = new GameObject("outline");
        outlineGO.transform.parent = go.transform;
        outlineGO.transform.localPosition = Vector3.zero;
        var outlineRenderer = outlineGO.AddComponent<SpriteRenderer>();
        outlineRenderer.sortingLayerName = "Characters";

        // The outline sprite is looked up by the portrait sprite's name plus "_outline"; without a
        // match the outline renderer stays empty.
        var outlineSprite = renderer.sprite == null ? null : characterInfo.GetOutline(renderer.sprite.name + "_outline");
        if(outlineSprite)
        {
            outlineRenderer.sprite = outlineSprite;
        }

        var actor = go.AddComponent<GAPActor>();
        actor.SetRenderers(renderer, outlineRenderer);
        actor.CharacterInfo = characterInfo;
        actor.OutlineRGBBase = characterInfo.NameColor;
        Actors.Add(characterInfo.name, actor);

        return actor;
    }
}
