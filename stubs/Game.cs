// Stand-in for the game: a portal renderer with the setting the plug-in turns off.
namespace ULTRAKILL.Portal
{
    public class PortalRenderV2 : UnityEngine.MonoBehaviour
    {
        public bool doOcclusionPass;

        // Called by the engine when the portal spawns; the game's rendering is not part of the stand-in.
        private void Start()
        {
        }
    }
}
