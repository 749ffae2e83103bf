/*
 * Holds one friend's profile and presence fields. The constructor maps the numeric status onto
 * Status by position, from 0 = OFFLINE to 4 = REQUEST.
 */
using UnityEngine;
using Photon;

public class Friend
{
    public int userid;
    public string picture;
    public Status status;
    public string displayName;
    public string currentRoom;
    public int prestige;
    public int rank;

    public Friend(int userid, string picture, int status, string displayName, string currentRoom, int prestige, int rank)
    {
        this.userid = userid;
        this.picture = picture;
        // The cast does not check the range, so an input of 7 becomes an unnamed Status value that
        // logs as "7".
        this.status = (Status)status;
        this.displayName = displayName;
        this.currentRoom = currentRoom;
        this.prestige = prestige;
        this.rank = rank;
        Debug.Log("New friend: " + this.status.ToString());
    }

    public enum Status
    {
        OFFLINE,
        ONLINE,
        INGAME,
        PENDING,
        REQUEST
    }
}
