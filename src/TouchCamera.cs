/*
 * Turns drags on a UI surface into look rotation for the local player: horizontal drag yaws the
 * whole player, and vertical drag rotates a nested body transform within a pitch range tracked in
 * curDif. It does nothing before a game shell and local player exist or after the game ends.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class TouchCamera : MonoBehaviour, IEventSystemHandler,IPointerUpHandler,IDragHandler,IPointerDownHandler {

    float width;
    public Transform player;
    private Transform body;
    private float curDif = 0;

    // Use this for initialization
    void Start()
    {
        // Drag deltas are divided by a twentieth of the screen width, using integer division, so
        // turn speed scales with screen size.
        width = (Screen.width / 20);
    }

    public void OnDrag(PointerEventData data)
    {
	    if(GameManager.gameShell == null){
            return;
        }
        if(GameManager.getGameState() == GameState.PostGame)
            return;
            
       
        if(GameManager.gameShell.localPlayer == null)
            return;
       if(player == null && GameManager.gameShell.localPlayer!=null){
           player = GameManager.gameShell.localPlayer;
           body = player.FindChild("Body").GetChild(0).GetChild(0).GetChild(0).GetChild(0);
       }

        player.Rotate(0, (data.delta.x / width * 2000) * Time.deltaTime, 0);
        float val = (data.delta.y / width * 2000) * Time.deltaTime;
        // The limit is checked before rotating, so one large step can carry curDif past 43 or
        // below -60.
        if(val > 0 && curDif < 43){
            body.Rotate(0,-val,0);
            curDif+= val;
        }
        if(val < 0 && curDif > -60){
            body.Rotate(0,-val,0);
            curDif+= val;
        }
    }

    public void OnPointerUp(PointerEventData data)
    {
    }

    public void OnPointerDown(PointerEventData data)
    {
    }
}
