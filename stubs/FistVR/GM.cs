// Stand-in for the game's manager (namespace FistVR), not the real game: the player's body and
// the control options, which the host sets.
using UnityEngine;

namespace FistVR
{
    public static class GM
    {
        public static FVRPlayerBody CurrentPlayerBody;
        public static GameOptions Options = new GameOptions();
    }

    public class FVRPlayerBody : MonoBehaviour
    {
        public Transform Head;
        public Transform FilteredHead;
    }

    public class GameOptions
    {
        public ControlOptions ControlOptions = new ControlOptions();
    }

    public class ControlOptions
    {
        public enum HandFilteringMode
        {
            Off,
            On
        }

        public bool UseVirtualStock = true;
        public bool UseGunRigMode2;
        public HandFilteringMode HandFiltering = HandFilteringMode.Off;
    }
}
