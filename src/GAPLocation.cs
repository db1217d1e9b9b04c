/*
 * Empty component with no fields or behaviour of its own.
 */
using MoonSharp.Interpreter;
using UnityEngine;

public class GAPLocation : MonoBehaviour
{
}
