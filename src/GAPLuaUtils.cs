using System.Collections;
using System.Collections.Generic;
using MoonSharp.Interpreter;
using UnityEngine;
using System.Linq;

/// <summary>
/// Fungus initializer that loads the modules in CustomModuleNames into Lua globals.
/// </summary>
public class GAPLuaUtils : Fungus.LuaEnvironmentInitializer
{
    public Fungus.LuaEnvironment LuaEnvironment;

	[Tooltip("List of names for files in a 'Resources/Lua' folder, minus .txt, containing modules. Their names become the global lua mapping key.")]
    public List<string> CustomModuleNames = new List<string>();

	public static IEnumerator CallLuaClosure(Fungus.LuaEnvironment luaEnv, Closure callback)
	{
	    // Wait until the end of the frame, then execute the callback closure if one exists.
	    // Usually we would want one frames delay before executing a callback closure so that the lua say/menu etc has actually visibly started.
	    yield return new WaitForEndOfFrame();

	    if (callback != null)
	    {
	        luaEnv.RunLuaFunction(callback, true, null);
	    }
	}
	
	public override void Initialize()
    {
        if (LuaEnvironment == null)
        {
            Debug.LogError("No Lua Environment found");
            return;
        }

		if (LuaEnvironment.Interpreter == null)
		{
			Debug.LogError("No Lua interpreter found");
			return;
		}

		InitGAPLuaModules();

    }

	protected virtual void InitGAPLuaModules()
	{
		var interpreter = LuaEnvironment.Interpreter;

	    foreach (string moduleName in CustomModuleNames)
		{
			//Load custom dependencies in Resources/Lua folder
			Table moduleTable = null;
	        // The required module is a chunk function. Calling it must return a table, otherwise
	        // loading stops.
	        var module = interpreter.RequireModule(moduleName);
	        if (module != null && module.Type == DataType.Function)
	        {
	            moduleTable = module.Function.Call().Table;
	        }

	        if (moduleTable == null)
	        {
	            Debug.LogError("Failed to create custom module table");
	            // Returning here also skips every module later in the list, so list order matters.
	            return;
	        }

	        interpreter.Globals[moduleName] = moduleTable;

	        //'gap', 'gap_strings' and 'gap_names' have functions/constants that should be globals.
	        if (moduleName == "gap" || moduleName == "gap_strings" || moduleName == "gap_names")
	        {
	            foreach (var pair in moduleTable.Pairs)
	            {
	                // Existing globals are never overwritten. If two modules clash, the one
	                // earlier in the list keeps the name.
	                if (interpreter.Globals.Keys.Contains(pair.Key))
	                {
	                    Debug.LogError("Lua globals already contains a variable " + pair.Key);
	                }
	                else
	                {
	                    interpreter.Globals[pair.Key] = pair.Value;
	                }
	            }
	        }
	    }
	}

	/// <summary>
	/// Scripts pass through unchanged.
	/// </summary>
	public override string PreprocessScript(string input)
    {
        return input;
    }

    /// <summary>
    /// Stops every coroutine running on the LuaEnvironment component.
    /// </summary>
    public void StopLuaCoroutineScripts()
    {
        LuaEnvironment.StopAllCoroutines();
    }

}
