/*
 * Adds the tunnel's shared material to the fader so it fades with the rest. Each frame, it turns
 * off the tunnel and its end-cap renderer once the fade reaches 0.
 */
using UnityEngine;

public class TunnelCustomFader : MonoBehaviour
{
    [SerializeField] 
    private GameObjectFader fader;

    [SerializeField] 
    private Kvant.Tunnel tunnel;

    [SerializeField]
    private MeshRenderer tunnelEndsRenderer;

    // Start is called before the first frame update
    private void Start()
    {
        // The bool casts use Unity's object check, so destroyed references count as missing too.
        if (!(bool)fader || !(bool)tunnel || !(bool)tunnelEndsRenderer) {
            Debug.LogWarning("Invalid tunnel or fader or tunnel ends");
            return;
        }

        fader.AddCustomFadeElement(tunnel.sharedMaterial);
    }

    // Update is called once per frame
    private void Update()
    {
        if (!(bool)fader || !(bool)tunnel || !(bool)tunnelEndsRenderer) {
            return;
        }

        // Only a fade of exactly 0 disables them, so any partial fade keeps both visible.
        tunnelEndsRenderer.enabled = tunnel.enabled = !(fader.GetFade() == 0.0f);
    }
}
