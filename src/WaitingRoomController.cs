/*
 * Quits the application when its close handler is called; Start and Update are empty.
 */
using UnityEngine;

public class WaitingRoomController : MonoBehaviour
{

    void Start()
    {

    }

    void Update()
    {

    }
    
    public void OnClosedClicked()
    {
        Debug.Log("closing");
        Application.Quit();
    }


}
