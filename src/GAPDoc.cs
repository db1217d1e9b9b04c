/*
 * Empty marker component that the doc viewer finds and moves under its content.
 */
using UnityEngine;

public class GAPDoc: MonoBehaviour
{
    
}
