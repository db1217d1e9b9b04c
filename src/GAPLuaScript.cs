/*
 * Compiles an object's Lua source into a function and runs it, one run at a time, under a
 * game-wide Lua focus. Initialise finds the Lua environment, compiles any stored source and takes
 * a unique token from GAPGame. OnExecute uses that token to get the focus, marks the script as
 * executing, and in the completion callback releases the focus and clears the mark.
 * SetPropLuaScript replaces the compiled function but is refused while a run is in progress.
 */
using System;
using MoonSharp.Interpreter;
using UnityEngine;

public class GAPLuaScript : MonoBehaviour
{
    [Tooltip("A Lua string to execute.")]
    [TextArea(5, 50)]
    [SerializeField]
    protected string luaScript = string.Empty;

    bool _initialised;
    bool _executing;

    /// <summary>
    /// Stays -1 until Initialise gets a token, and is reset to -1 at the start of each attempt.
    /// </summary>
    public int ScriptToken = -1;
    Fungus.LuaEnvironment _luaEnvironment;
    Closure _luaFunction;

    public void Initialise()
    {
        if (_initialised)
        {
            return;
        }
        ScriptToken = -1;

        _luaEnvironment = FindObjectOfType<Fungus.LuaEnvironment>();
        if (_luaEnvironment == null)
        {
            Debug.LogError("Unable to find lua environment");
            return;
        }

        // With empty source, _luaFunction stays null.
        if (!String.IsNullOrEmpty(luaScript))
        {
            SetPropLuaScript(luaScript);
        }

        if (GAPGame.Instance == null)
        {
            Debug.LogError("GAPGame not found.");
            return;
        }

        ScriptToken = GAPGame.Instance.MakeUniqueLuaToken();
        // Set only after a token is obtained; every earlier return leaves this false, so
        // Initialise can be tried again.
        _initialised = true;
    }

    public void OnExecute(Action onStart, Action onEnd)
    {
        if (!_initialised)
        {
            Debug.LogWarning("Not initialised. Won't execute");
            return;
        }

        if (!GAPGame.Instance.TryGetGameLuaFocus(ScriptToken))
        {
            Debug.LogWarning("Unable to get lua focus.");
            return;
        }

        if (_executing)
        {
            Debug.LogWarning("Already executing??");
            return;
        }

        _executing = true;

        if (onStart != null)
        {
            onStart();
        }

        _luaEnvironment.RunLuaFunction(_luaFunction, true, (a) =>
        {
            // The focus is released and the flag cleared before onEnd, so onEnd can start another
            // script.
            GAPGame.Instance.ReleaseLuaFocus(ScriptToken);
            _executing = false;

            if (onEnd != null)
            {
                onEnd();
            }
        });
    }


    public void SetPropLuaScript(string script)
    {
        if (_executing)
        {
            Debug.LogError("Lua script is current already executing. Don't change script.");
            return;
        }

        // The chunk name is the object's transform path plus ".LuaScript", which identifies this
        // source in Lua error messages.
        Closure closure = _luaEnvironment.LoadLuaFunction(script, GAPUtils.GetPath(this.transform) + ".LuaScript");
        if (closure == null)
        {
            Debug.LogError("Unable to load lua function");
            return;
        }

        // Source and function are replaced only when the script compiles, so a failed load keeps
        // the previous function.
        luaScript = script;
        _luaFunction = closure;
    }
}
