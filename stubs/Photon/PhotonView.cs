// Stand-in of PUN classic's PhotonView and the Photon.MonoBehaviour / Photon.PunBehaviour bases with the callbacks PhotonNetwork calls.
using Hashtable = ExitGames.Client.Photon.Hashtable;

public class PhotonView : UnityEngine.MonoBehaviour
{
    /// <summary>Set by the scene builder (or the code); the same on every player.</summary>
    public int viewID;
    /// <summary>Scene views belong to the master client.</summary>
    public PhotonPlayer owner { get { return PhotonNetwork.masterClient; } }
    /// <summary>
    /// owner is the master client for every view here, so isMine holds only on the master or with
    /// no room, while PUN gives an instantiated view its creator as owner.
    /// </summary>
    public bool isMine { get { return owner == null || owner.IsLocal; } }

    public void RPC(string methodName, PhotonTargets target, params object[] parameters)
    {
        PhotonNetwork.RPC(this, methodName, target, parameters);
    }
}

namespace Photon
{
    public class MonoBehaviour : UnityEngine.MonoBehaviour
    {
        public PhotonView photonView { get { return GetComponent<PhotonView>(); } }
    }

    public class PunBehaviour : MonoBehaviour
    {
        public virtual void OnConnectedToMaster() { }
        public virtual void OnFailedToConnectToPhoton(DisconnectCause cause) { }
        public virtual void OnConnectionFail(DisconnectCause cause) { }
        public virtual void OnDisconnectedFromPhoton() { }
        public virtual void OnJoinedLobby() { }
        public virtual void OnReceivedRoomListUpdate() { }
        public virtual void OnCreatedRoom() { }
        public virtual void OnJoinedRoom() { }
        public virtual void OnLeftRoom() { }
        public virtual void OnPhotonCreateRoomFailed(object[] codeAndMsg) { }
        public virtual void OnPhotonJoinRoomFailed(object[] codeAndMsg) { }
        public virtual void OnPhotonRandomJoinFailed(object[] codeAndMsg) { }
        public virtual void OnPhotonPlayerConnected(PhotonPlayer newPlayer) { }
        public virtual void OnPhotonPlayerDisconnected(PhotonPlayer otherPlayer) { }
        public virtual void OnMasterClientSwitched(PhotonPlayer newMasterClient) { }
        public virtual void OnPhotonCustomRoomPropertiesChanged(Hashtable propertiesThatChanged) { }
        public virtual void OnPhotonPlayerPropertiesChanged(object[] playerAndUpdatedProps) { }
        public virtual void OnUpdatedFriendList() { }
    }
}
