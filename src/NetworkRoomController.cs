/*
 * Extends NetworkManager to start a host, client or server-only session, using the port and IP
 * text fields or the H, C and S keys. The flags playing, serverOnly and typing control which keys
 * act. Connect, disconnect, timeout and stop paths all bring the main menu back. The username is
 * loaded from PlayerPrefs at start and saved back whenever it changes.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine.Networking;
using UnityEngine;
using UnityEngine.UI;
using TMPro;


// Responsible for hosting and joining functions
public class NetworkRoomController : NetworkManager
{
    public bool thisServer = false; // Is this client that is running the game its own server?
    public NetworkManager networkManager;

    // Input values
    public TMP_InputField usernameInput;
    public TMP_InputField portInput;
    public TMP_InputField ipInput;

    // Saved values
    public string username;

    private NetworkClient thisClient;

    public Canvas mainScreen;
    public GameObject serverStopButton;

    public bool typing = false;
    bool serverOnly = false;

    bool host = false;
    bool client = false;
    bool playing = false;

    // Use this for initialization
    void Start()
    {
        networkManager = gameObject.GetComponent<NetworkManager>();
        username = PlayerPrefs.GetString("username", "Player");
        usernameInput.text = username;
    }

    // Update is called once per frame
    void Update()
    {
        // Hotkeys are ignored while an input field is focused or a session is running, so typing a
        // name cannot start a session.
        if (!typing && !playing)
        {
            if (Input.GetKeyDown(KeyCode.H))
            {
                HostPressed();
            }
            else if (Input.GetKeyDown(KeyCode.C))
            {
                ClientPressed();
            }
            else if (Input.GetKeyDown(KeyCode.S))
            {
                ServerOnlyPressed();
            }
        }


        // This only acts while playing is false. That holds in server-only mode, because
        // ServerOnlyPressed never sets playing.
        if (Input.GetKeyDown(KeyCode.X) && !playing)
        {
            if (serverOnly)
            {
                StopServerOnly();
            }
            else if (host || client)
            {
                StopGamePlay();
            }
        }
    }


    public void UsernameChanged()
    {
        username = usernameInput.text;
        // SetString changes PlayerPrefs in memory only. The Save calls in the start methods and in
        // StopTyping write it to disk.
        PlayerPrefs.SetString("username", username);
    }

    public void HostPressed()
    {
        PlayerPrefs.Save();

        // int.Parse throws on empty or non-numeric port text, before anything is started.
        networkPort = int.Parse(portInput.text);
        playing = true;

        username = usernameInput.text;
        Debug.Log("starting host");
        StartHost();
        serverStopButton.gameObject.SetActive(true);
    }

    public void ClientPressed()
    {
        PlayerPrefs.Save();

        networkPort = int.Parse(portInput.text);
        playing = true;

        networkAddress = ipInput.text;
        // The returned client is kept so ConnectionTimeout can check whether it connected.
        thisClient = StartClient();

        serverStopButton.gameObject.SetActive(true);

        StartCoroutine(ConnectionTimeout());
    }

    public void ServerOnlyPressed()
    {
        PlayerPrefs.Save();

        networkPort = int.Parse(portInput.text);
        serverStopButton.SetActive(true);

        serverOnly = true;

        StartServer();
    }

    public void StopGamePlay()
    {
        Debug.Log("Stopping game play");
        // This branch depends on thisServer. Otherwise the session is left as a client.
        if (thisServer)
        {
            Debug.Log("Stopping server");
            StopHost();
            StopServer();

            thisServer = false;
        }
        else
        {
            Debug.Log("Disconnecting client");
            StopClient();
        }

        // Showing the menu and clearing the flags lets the hotkeys work again.
        mainScreen.gameObject.SetActive(true);
        serverStopButton.gameObject.SetActive(false);
        host = false;
        client = false;
        playing = false;
    }
    public void StopServerOnly()
    {
        StopServer();
        serverStopButton.SetActive(false);

        serverOnly = false;
        playing = false;
    }

    IEnumerator ConnectionTimeout()
    {
        yield return new WaitForSeconds(5.0f);
        // If the client has not connected within 5 seconds, it is disconnected and the menu comes
        // back. If it has connected, nothing happens.
        if (!thisClient.isConnected)
        {
            // Connection timeout
            Debug.Log("Connection timeout");
            thisClient.Disconnect();
            mainScreen.gameObject.SetActive(true);
            serverStopButton.gameObject.SetActive(false);
            playing = false;
        }
    }


    public void StartTyping()
    {
        // Set while an input field is focused, so Update skips the hotkeys.
        typing = true;
    }
    public void StopTyping()
    {
        PlayerPrefs.Save();
        typing = false;
    }

    public override void OnClientDisconnect(NetworkConnection connection)
    {
        // The base handling runs first, then the menu is restored.
        base.OnClientDisconnect(connection);
        playing = false;
        mainScreen.gameObject.SetActive(true);
        serverStopButton.SetActive(false);
    }
    public override void OnClientConnect(NetworkConnection conn)
    {
        base.OnClientConnect(conn);
        // The menu is hidden only once connected, so it stays visible while a connection is being
        // attempted.
        mainScreen.gameObject.SetActive(false);
    }

    public void OnClosedClicked()
    {
        Debug.Log("closing");
        Application.Quit();
    }
}
