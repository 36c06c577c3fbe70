/*
 * A point of interest with no behaviour beyond PointOfInterestBase.
 */
using UnityEngine;

public class PinScript : PointOfInterestBase
{
}
