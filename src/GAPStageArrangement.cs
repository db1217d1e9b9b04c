/*
 * Empty marker component; GAPStageArea toggles these children by GameObject name.
 */
using UnityEngine;

public class GAPStageArrangement : MonoBehaviour
{

}
