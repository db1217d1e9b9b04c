/*
 * Shows an animated swipe prompt until the object has moved far enough or HintStop is called, then
 * fades it and hides it. Start hides the object at launch, and HintNow brings it back. Once a
 * swipe is detected, _hintTaken makes later HintNow calls do nothing until HintReset clears it.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

[RequireComponent(typeof(Animator))]
public class GAPSwipeHint : MonoBehaviour
{
    /// <summary>
    /// Compared against the full distance moved in world space, not only along x.
    /// </summary>
    public float RequiredXMoveDelta = 4;

    private Animator _animator;

    private bool _hintTaken;
    private bool _stopHinting;

    void Start()
    {
        _animator = GetComponent<Animator>();
        _animator.StopPlayback();
        gameObject.SetActive(false);
    }

    public void HintReset()
    {
        _hintTaken = false;
    }

    public void HintNow(bool flip)
    {
        if(_hintTaken)
            return;

        // Stops a previous hint loop so two never run at once.
        StopAllCoroutines();

        if(flip)
        {
            // Negative x scale mirrors the prompt to point the other way.
            transform.localScale = new Vector3(-1, 1, 1);
        }
        else
        {
            transform.localScale = new Vector3(1, 1, 1);
        }

        if(!gameObject.activeInHierarchy)
            gameObject.SetActive(true);

        _stopHinting = false;
        StartCoroutine(DoHintUntilMove());
    }

    public void HintStop()
    {
        _stopHinting = true;
    }

    private IEnumerator DoHintUntilMove()
    {
        _animator.Play("SwipeIn");
        _animator.SetBool("hint", true);

        // Records the hint object's own world position, so only movement of its transform, such as
        // via a moving parent, counts.
        Vector3 camStartPos = transform.position;
        float dist = 0f;

        while(!_hintTaken && !_stopHinting)
        {
            dist = (camStartPos - transform.position).magnitude;
            if(dist > RequiredXMoveDelta)
            {
                _hintTaken = true;
            }

            yield return null;
        }

        _animator.SetBool("hint", false);

        // The animator gets three seconds to play out before the object is deactivated.
        var t = 0f;
        while(t < 3f)
        {
            t += Time.deltaTime;
            yield return null;
        }

        gameObject.SetActive(false);
    }
}
