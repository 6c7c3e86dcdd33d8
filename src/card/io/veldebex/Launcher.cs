/*
 * Runs Photon matchmaking for a two-player card game and relays each move between the two clients
 * as RPCs. Connect marks this client as "player2" and either joins a room or connects first, in
 * which case OnConnectedToMaster or OnJoinedLobby starts the same join. A failed join makes the
 * client "player1" and creates a two-player room tagged with the current level. Once two players
 * are in the room, setPlayerName runs as a two-leg handshake that hands out names, picture URL and
 * dealt cards. The roomLeft flag ties leaveThisRoom to the connection callbacks, so the splash
 * scene loads only after the leave has finished.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using ExitGames.Client.Photon;
using Photon.Pun;
using Photon.Realtime;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Hashtable = ExitGames.Client.Photon.Hashtable;
using Random = UnityEngine.Random;

namespace card.io.veldebex
{
    /// <summary>
    /// RPCs are sent through this component's photonView, so both clients need this component on
    /// the same networked object for the [PunRPC] methods below to be found by name.
    /// </summary>
    public class Launcher : MonoBehaviourPunCallbacks
    {
        #region Public Fields

        [Tooltip("The maximum number of players per room. When a room is full, it can't be joined by new players, and so new room will be created")]
        public GameObject prnt;
        /// <summary>
        /// Object carrying the mainGame component; every RPC receiver forwards the opponent's move
        /// to it.
        /// </summary>
        public GameObject mainGamePrnt;
        /// <summary>
        /// Panel shown when joining a room from an invite ("fromDynamic") fails; in that case no
        /// room is created.
        /// </summary>
        public GameObject noRoom;
        public GameObject scoreObject;
        #endregion
        
        #region Private Fields
        /// <summary>  
        /// This client's version number. Users are separated from each other by gameVersion (which allows you to make breaking changes).  
        /// </summary>  
        string gameVersion = "1";
        /// <summary>
        /// False only between leaveThisRoom and the next master, lobby or disconnect callback; true
        /// is also the starting state, so the first OnConnectedToMaster after ConnectUsingSettings
        /// does start a join.
        /// </summary>
        private bool roomLeft = true;

        #endregion
        
        #region MonoBehaviour CallBacks
        
        
        void Awake()
        {
            // Each client loads its own scenes; leaving to the splash screen does not pull the
            // other player along.
            PhotonNetwork.AutomaticallySyncScene = false;
        }

        // Start is called before the first frame update  
        void Start()
        {
            
        }
        /// <summary>
        /// Reached after ConnectUsingSettings in Connect, or after LeaveRoom returns this client to
        /// the master server.
        /// </summary>
        public override void OnConnectedToMaster()
        {
            Debug.Log("PUN Basics Tutorial/Launcher: OnConnectedToMaster() was called by PUN");
            // Back on the master server after leaveThisRoom: leaveTheRoom loads the splash scene,
            // so no new join is started.
            if (!roomLeft)
            {
                roomLeft = true;
                return;
            }
            // Joins only when not already in a room; otherwise the callback does nothing.
            if (!PhotonNetwork.InRoom)
                {
                    roomLeft = true;
                    // The "level" key matches the one CreateRoom lists in
                    // CustomRoomPropertiesForLobby, so random matching pairs only players on the
                    // same level, for example 3 when "currentLevel" was never saved.
                    Hashtable expectedCustomRoomPropertiesForTheJoinAttempt = new Hashtable () { { "level", PlayerPrefs.GetFloat("currentLevel", 3) } };
                    if (PlayerPrefs.GetString("personalGame", "noName") != "noName")
                    {
                        PhotonNetwork.JoinRoom(PlayerPrefs.GetString("personalGame"));
                        prnt.GetComponent<matchScreen>().infoText.text = PlayerPrefs.GetString("personalGame") + "NewRoom";
                        
                    }else{
                        // A max-player value of 0 does not filter rooms by size; only the level
                        // property is matched.
                        PhotonNetwork.JoinRandomRoom(expectedCustomRoomPropertiesForTheJoinAttempt, 0);
                        prnt.GetComponent<matchScreen>().infoText.text = "randomRoom";
                    }
                    
                    }
        }

        /// <summary>
        /// Same join as OnConnectedToMaster, with different status texts, and roomLeft is reset
        /// here whenever the client is not in a room.
        /// </summary>
        public override void OnJoinedLobby(){
            if (!PhotonNetwork.InRoom) {
                roomLeft = true; 
                Hashtable expectedCustomRoomPropertiesForTheJoinAttempt = new Hashtable () { { "level", PlayerPrefs.GetFloat("currentLevel", 3) } };
                    if (PlayerPrefs.GetString("personalGame", "noName") != "noName")
                    {
                        PhotonNetwork.JoinRoom(PlayerPrefs.GetString("personalGame"));
                        prnt.GetComponent<matchScreen>().infoText.text = "lobbyJoin";
                    }
                    else
                    {
                        PhotonNetwork.JoinRandomRoom(expectedCustomRoomPropertiesForTheJoinAttempt, 0);
                        prnt.GetComponent<matchScreen>().infoText.text = "randomRoomJoin";
                    }
            }
        }

        [PunRPC]
        void ChatMessage(string nickName, string message) {
            Debug.Log(string.Format("ChatMessage {0} {1}", nickName, message));
        }
        
        [PunRPC]
        void setPlayerName(string player1Name, string player2Name, string cardString, string url, string receiver)
        {
            // Both conditions are needed because the RPC goes to All, so each message reaches both
            // clients and only the one whose stored name equals receiver acts on it.
            if (receiver == PlayerPrefs.GetString("playerName") && PlayerPrefs.GetString("playerName")=="player1")
            {
                Debug.Log(cardString);
                prnt.GetComponent<matchScreen>().gameObject.SetActive(true);
                prnt.GetComponent<matchScreen>().updatePlayerName(player1Name, player2Name, url);
                this.mainGamePrnt.GetComponent<mainGame>().multiSetCard(cardString);
                // PlayerList[0] and [1] need two players in the room; the reply carries player1's
                // own picture URL, or "noUrl" when none is saved.
                photonView.RPC("setPlayerName", RpcTarget.All, PhotonNetwork.PlayerList[0].NickName, PhotonNetwork.PlayerList[1].NickName, cardString, PlayerPrefs.GetString("picUrl", "noUrl"), "player2");
            }else if (PlayerPrefs.GetString("playerName")=="player2" && receiver == PlayerPrefs.GetString("playerName"))
            {
                prnt.GetComponent<matchScreen>().gameObject.SetActive(true);
                // The names are passed in the reverse order of the player1 branch, and the URL
                // shown here is the one player1 sent.
                prnt.GetComponent<matchScreen>().updatePlayerName(player2Name, player1Name, url);
                this.mainGamePrnt.GetComponent<mainGame>().multiSetCard(cardString);
            }

            // Runs on every client that gets the RPC, whether or not it was the receiver.
            prnt.GetComponent<matchScreen>().infoText.text = "setPlayerName";

        }

        [PunRPC]
        void restartReceiver(string cardString)
        {
            Debug.Log(cardString);
            if (PlayerPrefs.GetString("playerName")=="player1")
            {
                this.mainGamePrnt.GetComponent<mainGame>().restartRound();
            }
            
            this.mainGamePrnt.GetComponent<mainGame>().multiSetCard(cardString);
        }

        [PunRPC]
        void pullDiscard(string whichPlayer)
        {

            // Move RPCs go to All, including the sender, so each receiver drops messages tagged
            // with its own player name and only the opponent applies the move.
            if (whichPlayer != PlayerPrefs.GetString("playerName"))
            {
                this.mainGamePrnt.GetComponent<mainGame>().oppPullDiscard();
            }
        }
        
        [PunRPC]
        void dropCardReceiver(string spriteName, string whichPlayer)
        {

            if (whichPlayer != PlayerPrefs.GetString("playerName"))
            {
                this.mainGamePrnt.GetComponent<mainGame>().oppDropCard(spriteName);
            }
        }
        
        [PunRPC]
        void pullFromDeckReceiver(string cardName, string whichPlayer)
        {

            if (whichPlayer != PlayerPrefs.GetString("playerName"))
            {
                this.mainGamePrnt.GetComponent<mainGame>().oppPullFromDeck(cardName);
            }
        }

        [PunRPC]
        void ioClickedReceiver(string cardList, string cardPos, string whichPlayer, string surrenderVal, string life)
        {

            Debug.Log(life+"ioClickReceive");
            if (whichPlayer != PlayerPrefs.GetString("playerName"))
            {
                this.mainGamePrnt.GetComponent<mainGame>().oppIoClick(cardList, cardPos, surrenderVal, life);
            }
        }
        #endregion
        #region MonoBehaviourPunCallbacks CallBacks
        /// <summary>  
        /// MonoBehaviourPunCallbacks Callback  
        /// Called when the client got disconnected.  
        /// </summary>  
        public override void OnDisconnected(DisconnectCause cause)
        {
            Debug.LogWarningFormat("PUN Basics Tutorial/Launcher: OnDisconnected() was called by PUN with reason {0}", cause);
            // A connection lost while leaving also ends the leave, so leaveTheRoom goes on.
            roomLeft = true;
        }
        
        /// <summary>
        /// Called when a join by room name fails, which is the personal-room path.
        /// </summary>
        public override void OnJoinRoomFailed(short returnCode, string message)
        {
            // Invite joins only report the failure; a missing or other value falls through to
            // creating the room.
            if (PlayerPrefs.GetString("fromDynamic")=="true")
            {
                noRoom.SetActive(true);
                PlayerPrefs.DeleteKey("fromDynamic");
            }
            else
            {
                Debug.Log("PUN Basics Tutorial/Launcher:OnJoinRandomFailed() was called by PUN. No random room available, so we create one.\nCalling: PhotonNetwork.CreateRoom");
            
                Debug.Log(returnCode + "<>" + message);
                prnt.GetComponent<matchScreen>().infoText.text = "roomJoinFailed";
                // The room creator becomes "player1", overwriting the "player2" that Connect
                // stored.
                PhotonNetwork.NickName = PlayerPrefs.GetString("displayName", "player1");
                PlayerPrefs.SetString("playerName", "player1");
                prnt.GetComponent<matchScreen>().player1Text.text = PlayerPrefs.GetString("displayName", "player1");
                // Two players per room, with "level" both set and exposed to the lobby so
                // JoinRandomRoom filters can see it.
                RoomOptions newRoomOptions = new RoomOptions() { CustomRoomProperties = new Hashtable() { { "level", PlayerPrefs.GetFloat("currentLevel", 3) } }, CustomRoomPropertiesForLobby = new[] { "level" }, MaxPlayers = 2 };      
                
                if (PlayerPrefs.GetString("personalGame", "noName") != "noName")
                {
                    PhotonNetwork.CreateRoom (PlayerPrefs.GetString("personalGame"), newRoomOptions, TypedLobby.Default);
                    prnt.GetComponent<matchScreen>().infoText.text = "newRoom"+PlayerPrefs.GetString("personalGame");
                    
                }else{
                    // With no personal room name, the room is created with an empty name for
                    // random matching.
                    PhotonNetwork.CreateRoom (string.Empty, newRoomOptions, TypedLobby.Default);
                    prnt.GetComponent<matchScreen>().infoText.text = "randomRoomiscreated";
                }
            }
        }

        public void gotoSplash()
        {
            SceneManager.LoadScene("splashScreen");
        }
        /// <summary>  
        /// MonoBehaviourPunCallbacks Callback  
        /// Called when a JoinRandom() call failed. The parameter provides ErrorCode and message.  
        /// </summary>  
        /// <remarks>
        /// Most likely all rooms are full or no rooms are available. <br/>  
        /// </remarks> 
        public override void OnJoinRandomFailed(short returnCode,string message)
        {
            // Same room creation as the non-invite branch of OnJoinRoomFailed; a failed random
            // join has no invite case to handle.
            Debug.Log("PUN Basics Tutorial/Launcher:OnJoinRandomFailed() was called by PUN. No random room available, so we create one.\nCalling: PhotonNetwork.CreateRoom");
            
            Debug.Log(returnCode + "<>" + message);
            prnt.GetComponent<matchScreen>().infoText.text = "roomJoinFailed";
            PhotonNetwork.NickName = PlayerPrefs.GetString("displayName", "player1");
            PlayerPrefs.SetString("playerName", "player1");
            prnt.GetComponent<matchScreen>().player1Text.text = PlayerPrefs.GetString("displayName", "player1");
            RoomOptions newRoomOptions = new RoomOptions() { CustomRoomProperties = new Hashtable() { { "level", PlayerPrefs.GetFloat("currentLevel", 3) } }, CustomRoomPropertiesForLobby = new[] { "level" }, MaxPlayers = 2 };      
            
            if (PlayerPrefs.GetString("personalGame", "noName") != "noName")
            {
                PhotonNetwork.CreateRoom (PlayerPrefs.GetString("personalGame"), newRoomOptions, TypedLobby.Default);
                prnt.GetComponent<matchScreen>().infoText.text = "newRoom"+PlayerPrefs.GetString("personalGame");
                
            }else{
                PhotonNetwork.CreateRoom (string.Empty, newRoomOptions, TypedLobby.Default);
                prnt.GetComponent<matchScreen>().infoText.text = "randomRoomiscreated";
            }
        }

        IEnumerator checkForOpponent()
        {
            // Waits 180 seconds (three minutes) for a second player.
            yield return new WaitForSeconds(180);
            // Leaves only if the room still has this client alone; if an opponent joined in the
            // meantime, nothing happens.
            if (PhotonNetwork.InRoom && PhotonNetwork.CurrentRoom.PlayerCount == 1)
            {
                leaveThisRoom();
            }
        }

        /// <summary>
        /// Sends a fixed test message to every client's ChatMessage, tagged with the view
        /// controller's nickname.
        /// </summary>
        public void sendVal()
        {
            Debug.Log("val sent");
            PhotonView view = PhotonView.Get(this);
            view.RPC("ChatMessage", RpcTarget.All, view.Controller.NickName,  "kkkk");
            
        }
        /// <summary>  
        /// MonoBehaviourPunCallbacks Callback  
        /// Called when entering a room (by creating or joining it). Called on all clients (including the Master Client).  
        /// </summary>  
        /// <remarks>
        /// When this is called, you can usually already access the existing players in the room via PhotonNetwork.PlayerList. 
        /// Check Room.PlayerCount to find out if enough players are in the room to start playing.  
        /// </remarks> 
        public override void OnJoinedRoom()  
        {
            Debug.Log("PUN Basics Tutorial/Launcher: OnJoinedRoom() called by PUN. Now this client is in a room.");  
            Debug.Log(photonView.Controller.NickName);
            // Set on every join, by creator and joiner alike.
            PlayerPrefs.SetString("currentPlayer", "player1");

            string playerNamesInRoom = PhotonNetwork.PlayerList.ToStringFull();
            Debug.Log(playerNamesInRoom);
            
            // The personal room name and the invite link's "fromDynamic" flag are cleared once in
            // a room, so a later join falls back to random matching and a later invite creates
            // its room.
            PlayerPrefs.SetString("personalGame","noName");
            PlayerPrefs.DeleteKey("personalGame");
            PlayerPrefs.DeleteKey("fromDynamic");
            
            // True on the client whose join filled the room, usually the "player2" joiner, so that
            // client deals the cards and starts the handshake.
            if (PhotonNetwork.CurrentRoom.PlayerCount >= 2)
            {
                mainGamePrnt.GetComponent<mainGame>().createPlayerCard();
                prnt.GetComponent<matchScreen>().player1Text.text = PhotonNetwork.PlayerList[0].NickName;
                prnt.GetComponent<matchScreen>().player2Text.text = PhotonNetwork.PlayerList[1].NickName;
                PhotonView view = PhotonView.Get(this);
                
                // The dealt cards are joined with commas, e.g. ["a","b","c"] becomes "a,b,c", and
                // each receiver's multiSetCard gets that string.
                string[] result = mainGamePrnt.GetComponent<mainGame>().playerLetter.ToArray();
                string cardString = string.Join(",", result);
                Debug.Log(cardString);
                view.RPC("setPlayerName", RpcTarget.All, PhotonNetwork.PlayerList[0].NickName, PhotonNetwork.PlayerList[1].NickName, cardString, PlayerPrefs.GetString("picUrl", "noUrl"), "player1");
            }else
            {
                // The first player in the room waits for an opponent in the background.
                StartCoroutine(checkForOpponent());
            }
            
        }

        public void leaveThisRoom()
        {
            // roomLeft goes back to true in OnConnectedToMaster or OnJoinedLobby. Those run once
            // LeaveRoom has returned the client to the master server, or in OnDisconnected, and
            // leaveTheRoom waits for that before loading the splash scene.
            roomLeft = false;
            PhotonNetwork.LeaveRoom();
            // Started after LeaveRoom so that it waits for the callbacks which set roomLeft back
            // to true.
            StartCoroutine(leaveTheRoom());
        }

        IEnumerator leaveTheRoom()
        {
            // Polls once per frame; if roomLeft never returns to true, the splash scene never
            // loads.
            while (!roomLeft)
            {
                yield return null;
            }
            
            SceneManager.LoadScene("splashScreen");
        }
        
        /// <summary>
        /// The senders below broadcast to All and tag the move with whichPlayer, which the
        /// receivers use to skip their own messages.
        /// </summary>
        public void pullFromDiscard(string whichPlayer)
        {
            photonView.RPC("pullDiscard", RpcTarget.All, whichPlayer);
        }

        public void dropCardSender(string spriteName, string whichPlayer)
        {
            photonView.RPC("dropCardReceiver", RpcTarget.All, spriteName, whichPlayer);
        }

        public void pullFromDeck(string spriteName, string whichPlayer)
        {
            photonView.RPC("pullFromDeckReceiver", RpcTarget.All, spriteName, whichPlayer);
        }

        public void ioClicked(string cardString, string cardPos, string surrender, string life)
        {
            Debug.Log(life+"ioclickLaunch");
            // Unlike the other senders, this one adds the local player's stored name itself.
            photonView.RPC("ioClickedReceiver", RpcTarget.All, cardString, cardPos, PlayerPrefs.GetString("playerName"), surrender, life);
        }

        public void restartLevel()
        {
            Debug.Log("restartRound");
            // Deals a new hand locally, then sends it as a comma-joined string so both clients
            // restart with the same cards.
            this.mainGamePrnt.GetComponent<mainGame>().createPlayerCard();
            
            string[] result = mainGamePrnt.GetComponent<mainGame>().playerLetter.ToArray();
            
            string cardString = string.Join(",", result);
            Debug.Log(cardString);
            photonView.RPC("restartReceiver", RpcTarget.All, cardString);
        }
        #endregion
        
        #region Public Methods
        /// <summary>  
        /// Start the connection process.  
        /// - If already connected and not in a room, we attempt joining the personal room or a random room; if in a room, we leave it  
        /// - if not yet connected, Connect this application instance to Photon Cloud Network  
        /// </summary>  
        public void Connect(GameObject caller)  
        {  
            // Every later matchScreen lookup uses the caller passed in here.
            prnt = caller;
            PhotonNetwork.NickName = PlayerPrefs.GetString("displayName", "player2");
            // Every client starts as "player2"; OnJoinRoomFailed or OnJoinRandomFailed turn it
            // into "player1" if it has to create the room.
            PlayerPrefs.SetString("playerName", "player2");
            Debug.Log("this guy's name is player2");
            
            if (PhotonNetwork.IsConnected)  
            {  
                if (!PhotonNetwork.InRoom) {
                    Hashtable expectedCustomRoomPropertiesForTheJoinAttempt = new Hashtable () { { "level", PlayerPrefs.GetFloat("currentLevel", 3) } };
                    if (PlayerPrefs.GetString("personalGame", "noName") != "noName")
                    {
                        PhotonNetwork.JoinRoom(PlayerPrefs.GetString("personalGame"));

                    }else
                    {
                        // Same level filter as the callbacks, with random matching, no expected
                        // users and the default lobby SQL filter left empty.
                        PhotonNetwork.JoinRandomRoom(expectedCustomRoomPropertiesForTheJoinAttempt, 0, MatchmakingMode.RandomMatching, null, string.Empty);
                    }

                    
                    prnt.GetComponent<matchScreen>().infoText.text = "photonisConnected";
                }
                else
                {
                    // A client still in a room only leaves here; with roomLeft still true, the
                    // OnConnectedToMaster that follows starts the new join.
                    PhotonNetwork.LeaveRoom();
                }
                
            }  
            else  
            {  
                // #Critical, we must first and foremost connect to Photon Online Server.  
                PhotonNetwork.GameVersion = this.gameVersion;  
                // Connection is asynchronous; the join happens later in OnConnectedToMaster or
                // OnJoinedLobby.
                PhotonNetwork.ConnectUsingSettings();
            }  
        }

        public void checkActivePlayer()
        {
            // Fewer than two players means the opponent has left the room, and mainGame is told
            // so.
            if (PhotonNetwork.CurrentRoom.PlayerCount<2)
            {
                this.mainGamePrnt.GetComponent<mainGame>().opponentLeft();
            }
        }
        #endregion
    }
}
