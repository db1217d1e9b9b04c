/*
 * Decides whether the game may run by asking a remote run-check endpoint and caching the answer.
 * While no fresh answer is held, it falls back to comparing the local clock with a fixed cutoff
 * time. CheckCanRun starts at most one request at a time. The coroutine reports through
 * onCheckCanRunComplete, which updates the shared flags, and canRun reads them. So the first call
 * returns the fallback result, and later calls return the server's answer once it has arrived.
 */
using System;
using System.Collections;
using UnityEngine;
using UnityEngine.Networking;

public class GAPCyreLia : MonoBehaviour
{
    public static GAPCyreLia Instance { get; set; }

    private bool _isFresh = false;
    private bool _waitingForResult = false;
    private bool _canRun = true;

    private void Awake()
    {
        GAPCyreLia.Instance = this;
        GAPCyreLia.Log("GAPCyreLia initialised");
    }

    private void OnDestroy()
    {
        GAPCyreLia.Instance = null;
    }

    public static void Log(string s)
    {
        Debug.Log("[GAPHP] " + s);
    }

    public bool Fresh() { return _isFresh; }

    public bool CheckCanRun()
    {
        // A request starts only when no answer is cached and none is pending; a failed request
        // clears freshness, so the next call retries.
        if (!_isFresh && !_waitingForResult)
        {
            _waitingForResult = true;
            StartCoroutine(_CheckCanRun(onCheckCanRunComplete));
        }
        return canRun();
    }

    IEnumerator _CheckCanRun(Action<bool, bool> callback)
    {
        UnityWebRequest www = UnityWebRequest.Get("https://www.run-check.example/api/run-check?game=GAP&version=1.0&platform=standalone");

        yield return www.SendWebRequest();
        if (www.error == null)
        {
            // Any response body that contains the text "true" counts as permission to run.
            callback.Invoke(true, www.downloadHandler.text.Contains("true"));
        }
        else
        {
            GAPCyreLia.Log("WWWRequest ERROR: " + www.error);
            callback.Invoke(false, false);
        }
    }

    private void onCheckCanRunComplete(bool success, bool canRun)
    {
        if (success) 
        { 
            _canRun = canRun;
            _isFresh = true;
        }
        else          
        {
            _isFresh = false;
        }

        _waitingForResult = false;
    }

    private bool canRun()
    {
        if (_isFresh) 
        {
            return _canRun;
        }
        else 
        {
            DateTime now = System.DateTime.Now;
            DateTime cutoffDate =  DateTime.Parse("2022/09/01 12:00:00");

            return now < cutoffDate;
        }
    }
}
