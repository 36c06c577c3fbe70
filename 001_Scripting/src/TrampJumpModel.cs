/*
 * Declares an empty serializable class that holds no data and has no behaviour.
 */
using UnityEngine;

[System.Serializable]
public class TrampJumpModel{

}
