/*
 * Keeps a networked list of per-plane stats and applies each added or replaced entry to the
 * matching plane in the scene. Each entry holds a plane's netId, an alive flag, a score, and an
 * attached flag with a cut value for each of five plane parts. On the server, Start seeds the list
 * from the planes tagged NonLocalPlayer plus this object. Update then adds an entry for any new
 * tagged plane whose netId is not yet listed. UpdatePlayerSettings replaces an entry by removing
 * the old one and appending the new one, either directly on the server or through a command from a
 * client.
 */
using UnityEngine;
using UnityEngine.Networking;
using System.Collections.Generic;
using System.Linq;

public partial class ServerController : NetworkBehaviour
{
    public SyncListPlayerStatList _syncPlayerStats = new SyncListPlayerStatList();

    public NetworkInstanceId thisNetID;

    public PlaneController planeController;

    void Start()
    {
        // Registered before any entries are added below, so that later changes are passed to
        // OnListChanged.
        _syncPlayerStats.Callback = OnListChanged;
        
        planeController = gameObject.GetComponent<PlaneController>();

        thisNetID = planeController.netId;

        List<GameObject> allNonLocalPlayers = new List<GameObject>(GameObject.FindGameObjectsWithTag("NonLocalPlayer"));
        // This object is added to the tagged ones so that the local plane also gets an entry.
        allNonLocalPlayers.Add(gameObject);
        foreach (GameObject pl in allNonLocalPlayers.ToArray())
        {
            // Only the server writes to the list, and objects on layer 11 are skipped; each part's
            // current attached state and cut value are copied from its PlaneCollisionController.
            if (isServer && pl.layer != 11)
            {
                PlaneController pC = pl.GetComponent<PlaneController>();
                AddPlayer(
                    _syncPlayerStats,
                    pC.netId,
                    true,
                    pC.eL.gameObject.GetComponent<PlaneCollisionController>().isAttached,
                    pC.eL.gameObject.GetComponent<PlaneCollisionController>().cut,
                    pC.body.gameObject.GetComponent<PlaneCollisionController>().isAttached,
                    pC.body.gameObject.GetComponent<PlaneCollisionController>().cut,
                    pC.propellorTR.gameObject.GetComponent<PlaneCollisionController>().isAttached,
                    pC.propellorTR.gameObject.GetComponent<PlaneCollisionController>().cut,
                    pC.wing.gameObject.GetComponent<PlaneCollisionController>().isAttached,
                    pC.wing.gameObject.GetComponent<PlaneCollisionController>().cut,
                    pC.rudder.gameObject.GetComponent<PlaneCollisionController>().isAttached,
                    pC.rudder.gameObject.GetComponent<PlaneCollisionController>().cut,
                    pC.scoreLocal
                    );
            }
        }      
    }

    /// <summary>
    /// Polls every frame. On the server, each tagged plane that is not on layer 11 and has no entry
    /// yet gets a default one: alive, all five parts attached, cut 0, and the plane's current
    /// score.
    /// </summary>
    void Update()
    {
        List<GameObject> allNonLocalPlayers = new List<GameObject>(GameObject.FindGameObjectsWithTag("NonLocalPlayer"));

        int index = 0;

        //find new to add
        foreach (GameObject pl in allNonLocalPlayers.ToArray())
        {
            PlaneController pC = pl.GetComponent<PlaneController>();

            if (pl.layer != 11)
            {
                // ToList copies the synced list so LINQ can scan it; a matching playerID means the
                // plane is already tracked, which keeps one entry per netId from this path.
                if (!_syncPlayerStats.ToList().Any(x => x.playerID == pC.netId))
                {
                    if (isServer)
                    {
                        AddPlayer(
                            _syncPlayerStats,
                            pC.netId,
                            true,
                            true,
                            0,
                            true,
                            0,
                            true,
                            0,
                            true,
                            0,
                            true,
                            0,
                            pC.scoreLocal
                            );
                    }
                }
            }

            index++;
        }
    }

    /// <summary>
    /// Runs on the server with the arguments sent by a client, then forwards them unchanged to
    /// AddPlayer.
    /// </summary>
    [Command]
    void CmdAddPlayer(
        SyncListPlayerStatList sL,
        NetworkInstanceId idIn,
        bool aliveIn,
        bool eAIN,
        float eCIN,
        bool bAIN,
        float bCIN,
        bool pAIN,
        float pCIN,
        bool wAIN,
        float wCIN,
        bool rAIN,
        float rCIN,
        int scoreIn)
    {
        AddPlayer(sL, idIn, aliveIn, eAIN, eCIN, bAIN, bCIN, pAIN, pCIN, wAIN, wCIN, rAIN, rCIN, scoreIn);
    }

    /// <summary>
    /// Packs the arguments into one entry and appends it to the given list; it does no duplicate
    /// check itself, so callers test for an existing playerID first.
    /// </summary>
    void AddPlayer(
        SyncListPlayerStatList sL,
        NetworkInstanceId idIn,
        bool aliveIn,
        bool eAIN,
        float eCIN,
        bool bAIN,
        float bCIN,
        bool pAIN,
        float pCIN,
        bool wAIN,
        float wCIN,
        bool rAIN,
        float rCIN,
        int scoreIn)
    {
        var playerStatInstance = new PlayerStatList
        {
            playerID = idIn,
            isAlive = aliveIn,
            eA = eAIN,
            eC = eCIN,
            bA = bAIN,
            bC = bCIN,
            pA = pAIN,
            pC = pCIN,
            wA = wAIN,
            wC = wCIN,
            rA = rAIN,
            rC = rCIN,
            score = scoreIn
        };

        sL.Add(playerStatInstance);
    }

    // Applies an added or replaced entry to the plane it names: score, alive, and each part shown with its cut or hidden once detached
    void OnListChanged(SyncListPlayerStatList.Operation op, int index)
    {
        // A removal or clear has no new entry to show, so only adds and sets go on to update a
        // plane.
        if (op != SyncListPlayerStatList.Operation.OP_ADD && op != SyncListPlayerStatList.Operation.OP_SET)
        {
            return;
        }
        PlayerStatList stats = _syncPlayerStats[index];
        // Both tags are searched so the entry can match this client's own plane as well as the
        // remote ones, by comparing netId with playerID.
        List<GameObject> planes = new List<GameObject>(GameObject.FindGameObjectsWithTag("LocalPlayer"));
        planes.AddRange(GameObject.FindGameObjectsWithTag("NonLocalPlayer"));
        foreach (GameObject pl in planes)
        {
            PlaneController pC = pl.GetComponent<PlaneController>();
            if (pC != null && pC.netId == stats.playerID)
            {
                pC.scoreLocal = stats.score;
                pC.isAlive = stats.isAlive;
                ShowPart(pC.eL.gameObject, stats.eA, stats.eC);
                ShowPart(pC.body.gameObject, stats.bA, stats.bC);
                ShowPart(pC.propellorTR.gameObject, stats.pA, stats.pC);
                ShowPart(pC.wing.gameObject, stats.wA, stats.wC);
                ShowPart(pC.rudder.gameObject, stats.rA, stats.rC);
            }
        }
    }

    /// <summary>
    /// A detached part is deactivated and its cut is ignored; an attached part is activated and its
    /// material's _Cutoff is set. For example, attached true with cut 0.3 shows the part with
    /// _Cutoff 0.3, while attached false just hides it.
    /// </summary>
    void ShowPart(GameObject part, bool attached, float cut)
    {
        part.SetActive(attached);
        if (attached)
        {
            part.GetComponent<Renderer>().material.SetFloat("_Cutoff", cut);
        }
    }

    [Command]
    void CmdUpdatePlayerSettings(PlayerStatList pSL)
    {
        PlayerSettingsUpdateFunc(pSL);
    }

    void PlayerSettingsUpdateFunc(PlayerStatList playerStatList)
    {
        // Find yields the first entry with this playerID, or a default value when none matches;
        // IndexOf then locates that value in the synced list.
        int index = _syncPlayerStats.IndexOf(_syncPlayerStats.ToList().Find(x => x.playerID == playerStatList.playerID));

        if (index > -1)
        {
            _syncPlayerStats.RemoveAt(index);
        }

        // The updated entry is appended after the old one is removed, so it moves to the end: with
        // [A, B, C], updating A gives [B, C, A'].
        _syncPlayerStats.Add(playerStatList);
    }

    /// <summary>
    /// The synced list is changed only on the server, so a client routes the update through the
    /// command instead.
    /// </summary>
    public void UpdatePlayerSettings(PlayerStatList _pSL)
    {
        if (isServer)
        {
            PlayerSettingsUpdateFunc(_pSL);
        }
        else
        {
            CmdUpdatePlayerSettings(_pSL);
        }
    }

    /// <summary>
    /// The e, b, p, w and r pairs hold the attached flag and cut value for eL, body, propellorTR,
    /// wing and rudder, in the order OnListChanged applies them.
    /// </summary>
    public struct PlayerStatList
    {
        public NetworkInstanceId playerID;
        public bool isAlive;
        public bool eA;
        public float eC;
        public bool bA;
        public float bC;
        public bool pA;
        public float pC;
        public bool wA;
        public float wC;
        public bool rA;
        public float rC;
        public int score;
    }

    /// <summary>
    /// SerializeItem and DeserializeItem must use the same field order and types, so a new field
    /// has to go at the same position in both.
    /// </summary>
    public class SyncListPlayerStatList : SyncListStruct<PlayerStatList>
    {
        public override PlayerStatList DeserializeItem(NetworkReader reader)
        {
            return new PlayerStatList
            {
                playerID = reader.ReadNetworkId(),
                isAlive = reader.ReadBoolean(),
                eA = reader.ReadBoolean(),
                eC = reader.ReadSingle(),
                bA = reader.ReadBoolean(),
                bC = reader.ReadSingle(),
                pA = reader.ReadBoolean(),
                pC = reader.ReadSingle(),
                wA = reader.ReadBoolean(),
                wC = reader.ReadSingle(),
                rA = reader.ReadBoolean(),
                rC = reader.ReadSingle(),
                score = (int)reader.ReadPackedUInt32()
            };
        }

        public override void SerializeItem(NetworkWriter writer, PlayerStatList item)
        {
            writer.Write(item.playerID);
            writer.Write(item.isAlive);
            writer.Write(item.eA);
            writer.Write(item.eC);
            writer.Write(item.bA);
            writer.Write(item.bC);
            writer.Write(item.pA);
            writer.Write(item.pC);
            writer.Write(item.wA);
            writer.Write(item.wC);
            writer.Write(item.rA);
            writer.Write(item.rC);
            // A negative score is cast to a large uint and takes the longest packed form, then
            // reads back as the same int.
            writer.WritePackedUInt32((uint)item.score);
        }
    }
}
