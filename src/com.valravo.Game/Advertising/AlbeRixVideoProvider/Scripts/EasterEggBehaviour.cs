/*
 * Defines a memberless Unity component, so attaching it adds no behaviour.
 */
using UnityEngine;

public class EasterEggBehaviour : MonoBehaviour {

}
