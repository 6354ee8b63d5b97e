/*
 * IClock backed by Time.realtimeSinceStartup, real seconds unaffected by time scale.
 */
using UnityEngine;

namespace Fenrivia.SmartDownloader.Util
{
    internal class UnityClock : IClock
    {
        public float CurrentTime => Time.realtimeSinceStartup;
    }
}
