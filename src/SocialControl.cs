/*
 * Manages the player's account on a remote social service through HTTP form posts: it creates
 * accounts, signs in, backs up profile data, claims reward codes, and loads, adds, accepts and
 * removes friends. Sign-in starts in Awake or init; without a stored socialID, getHash creates an
 * account, stores its id and hash in PlayerPrefs and calls signIn again. signIn posts a status,
 * and the first reply of "1" sets the static signedIn flag and runs onSignedIn, which loads
 * friends and backs up data. Static fields are shared by the main-menu instance and the in-game
 * instance, which mainMenu tells apart. FixedUpdate reposts the status periodically, and the
 * friends list drives the two UI lists and the request badge.
 */
using System.Collections;
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class SocialControl : MonoBehaviour
{
    /// <summary>
    /// Seconds of fixed-step time between automatic status posts; timer counts in seconds, so 290
    /// is a little under five minutes.
    /// </summary>
    int updateDelay = 290;
    /// <summary>
    /// Shared by every instance. Only doSetStatus sets it, when the server replies "1". It gates
    /// friend loading, backups and the periodic status post.
    /// </summary>
    public static bool signedIn;

    /// <summary>
    /// doSetStatus sends this as an int, so OFFLINE, ONLINE and INGAME post 0, 1 and 2; reordering
    /// the members changes what the server receives.
    /// </summary>
    public enum Status { OFFLINE, ONLINE, INGAME }
    /// <summary>
    /// Last status the server accepted; updateCurrentStatus posts it again.
    /// </summary>
    public Status status;

    /// <summary>
    /// Set from PlayerPrefs in init and from the account reply in getHash; the request coroutines
    /// read socialHash from PlayerPrefs rather than from this field.
    /// </summary>
    public string hash;
    /// <summary>
    /// Holds the room of an in-game friend whose join button was pressed.
    /// </summary>
    public string roomToJoin = string.Empty;

    /// <summary>
    /// Seconds since the last accepted status post; both updateStatus and FixedUpdate reset it to
    /// zero.
    /// </summary>
    public float timer;

    /// <summary>
    /// True for the instance in the main menu; it selects menu UI work such as the loading panel,
    /// buttons and request badge instead of reporting the current Photon room.
    /// </summary>
    public bool mainMenu;
    /// <summary>
    /// Set together with roomToJoin by a friend slot's join button.
    /// </summary>
    public bool joining;

    public GameObject deleteFriendWindow;
    /// <summary>
    /// Set by a slot's delete button; removeFriend reads this friend and deleteBtn, so the click
    /// must come first.
    /// </summary>
    public Friend deletableFriend;
    public GameObject deleteBtn;
    /// <summary>
    /// Shown and hidden by setLoading, which toggles it, so each request makes exactly one call
    /// before and one after.
    /// </summary>
    public GameObject loading;
    public GameObject friendsBtn;
    /// <summary>
    /// Main-menu badge for pending friend requests; its first child's Text shows the count.
    /// </summary>
    public GameObject requests;

    /// <summary>
    /// Rebuilt by doLoadFriendData and holds both friends and incoming requests, which status tells
    /// apart; the 40-entry cap in addFriend counts both.
    /// </summary>
    public List<Friend> friends = new List<Friend>();
    /// <summary>
    /// Assigned at the end of every Awake, so the most recently woken instance is the one
    /// referenced.
    /// </summary>
    public static SocialControl instance;

    /// <summary>
    /// Starts true, so the first signed-in main-menu Awake backs up once; cleared after a
    /// successful backup.
    /// </summary>
    public static bool needsBackup = true;
    /// <summary>
    /// "-1" until an account id is loaded or created; addFriend parses it with Int32.Parse, so it
    /// must stay numeric.
    /// </summary>
    public static string userId = "-1";

    /// <summary>
    /// In a game with Photon online, this either signs in or, if already signed in, reports INGAME
    /// with the room name and loads friends silently. In the main menu when signed in, it backs up
    /// once, posts ONLINE and loads friends.
    /// </summary>
    void Awake()
    {
        // The else branch reads PhotonNetwork.room.name, so this path expects to be inside a room;
        // when signIn runs instead, onSignedIn posts the in-game status once sign-in completes.
        if (!mainMenu && !PhotonNetwork.offlineMode)
        {
            if (!signedIn)
            {
                signIn();
            }
            else
            {
                setStatus(Status.INGAME, PhotonNetwork.room.name);
                loadFriendData(false);
            }
        }

        if (signedIn && mainMenu)
        {
            if (needsBackup)
            {
                tryBackupData();
                needsBackup = false;
            }

            // Resets the server status to ONLINE with no game when the menu loads after play.
            StartCoroutine(doSetStatus(Status.ONLINE, string.Empty));
            friendsBtn.SetActive(true);

            loadFriendData(false);
        }

        instance = this;
    }

    /// <summary>
    /// Clears the friend list and then either reuses the stored id and hash or requests a new
    /// account through checkHash(false).
    /// </summary>
    public void init()
    {
        friends.Clear();

        if (hasSocial())
        {
            userId = PlayerPrefs.GetString("socialID");
            hash = PlayerPrefs.GetString("socialHash");

            if (!signedIn)
                signIn();
        }
        else
        {
            checkHash(false);
        }
    }

    /// <summary>
    /// Time.fixedDeltaTime is added once per physics step; at the default 0.02 s step, 290 seconds
    /// takes 14,500 steps.
    /// </summary>
    void FixedUpdate()
    {
        if (!signedIn)
            return;

        timer += Time.fixedDeltaTime;

        if (timer >= updateDelay)
        {
            Debug.LogWarning("AUTO STATUS");

            // This condition reduces to mainMenu or online Photon. In an offline game no status is
            // posted because there is no room name to send, but the timer still resets.
            if(mainMenu || (!mainMenu && !PhotonNetwork.offlineMode))
                updateCurrentStatus();
            
            timer = 0;
        }
    }

    /// <summary>
    /// GameObject.Find returns only active objects, so the claim button must be active when this
    /// runs.
    /// </summary>
    public void checkCode(InputField input)
    {
        GameObject btn = GameObject.Find("ClaimBtn");
        StartCoroutine(doCheckCode(input.text, btn));
    }

    /// <summary>
    /// The button stays hidden while the request runs and is shown again after every reply branch.
    /// </summary>
    IEnumerator doCheckCode(string code, GameObject btn)
    {
        btn.SetActive(false);

        WWWForm hsFm = new WWWForm();
        hsFm.AddField("code", code);

        WWW hs = new WWW(Settings.SOCIAL_URL + "claim-code.php", hsFm);

        yield return hs;

        // hs.error is set on network or HTTP failure; otherwise the reply body is parsed.
        if (hs.error != null)
        {
            Util.showMessage("An error occurred.");
            Debug.LogError("Error: " + hs.error);
        }
        else if (hs.text.Equals("-1"))
        {
            Util.showMessage("Invalid code");
        }
        else
        {
            // Replies come as "coins-N", "skin-weapon-skin" or a plain store item name; for
            // example, "coins-500" splits on '-' into "coins" and "500" and adds 500 coins.
            string reward = hs.text;

            if (reward.StartsWith("coins-"))
            {
                int coins = Int32.Parse(reward.Split("-".ToCharArray())[1]);
                Saving.incrementValue("coins", coins);
                Saving.saveGame(false);

                MenuHandler.instance.refreshInfo();

                Util.showMessage("You claimed " + coins + " coins");
            }
            else if (reward.StartsWith("skin-"))
            {
                // "skin-a-b" gives weapon "a" and skin "b"; only pieces 1 and 2 of the split are
                // read.
                string weapon = reward.Split("-".ToCharArray())[1];
                string skin = reward.Split("-".ToCharArray())[2];

                StoreItem item = StoreManager.getWeaponSkin(weapon, skin);

                // When no matching item exists, nothing is granted and no message is shown.
                if (item != null)
                {
                    item.owned = true;
                    Util.showMessage("You claimed a " + weapon + " - " + skin);
                    Saving.saveGame(true);
                }
            }
            else
            {
                StoreItem item = StoreManager.itemByName(reward);

                if (item != null)
                {
                    item.owned = true;
                    Util.showMessage("You claimed a " + item.name);
                    Saving.saveGame(true);
                }
            }
        }

        btn.SetActive(true);
    }

    /// <summary>
    /// Flips visibility rather than setting it, so unpaired calls leave the panel inverted.
    /// </summary>
    public void setLoading()
    {
        if (loading.activeSelf)
            loading.SetActive(false);
        else
            loading.SetActive(true);
    }

    public void acceptRequest(int otherid, GameObject btn)
    {
        StartCoroutine(doAcceptRequest(otherid, btn));
    }

    /// <summary>
    /// Reply codes: "1" means try again shortly, "4" means invalid request, "6" means unknown user,
    /// "5" means accepted. On success the button stays hidden and the list reloads in menu mode,
    /// which rebuilds every slot.
    /// </summary>
    IEnumerator doAcceptRequest(int otherId, GameObject btn)
    {
        setLoading();
        btn.SetActive(false);

        WWWForm hsFm = new WWWForm();
        hsFm.AddField("hash", PlayerPrefs.GetString("socialHash"));
        hsFm.AddField("userid", userId);
        hsFm.AddField("otherid", otherId);

        WWW hs = new WWW(Settings.SOCIAL_URL + "accept-friend.php", hsFm);

        yield return hs;

        if (hs.error != null)
        {
            btn.SetActive(true);
            Util.showMessage("An error occurred.");
            Debug.LogError("Error: " + hs.error);
        }
        else if (hs.text.Equals("1"))
        {
            btn.SetActive(true);
            Util.showMessage(Localization.getPhrase("menu.tryfewseconds"));
        }
        else if (hs.text.Equals("4"))
        {
            btn.SetActive(true);
            Util.showMessage(Localization.getPhrase("menu.invalidrequest"));
        }
        else if (hs.text.Equals("6"))
        {
            btn.SetActive(true);
            Util.showMessage(Localization.getPhrase("menu.usernotexist"));
        }
        else if (hs.text.Equals("5"))
        {
            Util.showMessage(Localization.getPhrase("menu.requestaccepted"));
            loadFriendData(true);
        }
        else
        {
            btn.SetActive(true);
            Util.showMessage(Localization.getPhrase("menu.erroroccured"));
        }

        setLoading();
    }

    /// <summary>
    /// Linear scan that also matches pending requests, because they share the list.
    /// </summary>
    public bool hasFriend(int otherid)
    {
        for (int i = 0; i < friends.Count; i++)
        {
            if (friends[i].userid == otherid)
                return true;
        }

        return false;
    }

    /// <summary>
    /// Rejects a full list, the player's own id and an existing entry locally before any request is
    /// sent.
    /// </summary>
    public void addFriend(int otherid)
    {
        if (friends.Count >= 40)
        {
            Util.showMessage(Localization.getPhrase("menu.friendsfull"));
            return;
        }

        if (otherid == Int32.Parse(userId))
        {
            Util.showMessage(Localization.getPhrase("menu.addyourself"));
            return;
        }

        if (hasFriend(otherid))
        {
            Util.showMessage(Localization.getPhrase("menu.alreadyadded"));
            return;
        }

        StartCoroutine(doAddFriend(otherid));
    }

    /// <summary>
    /// Reads the id from the "FriendID" input; text that isn't an integer is reported as a user
    /// that does not exist.
    /// </summary>
    public void addFriend()
    {
        if (friends.Count >= 40)
        {
            Util.showMessage(Localization.getPhrase("menu.friendsfull"));
            return;
        }

        int otherId;
        if (!Int32.TryParse(GameObject.Find("FriendID").GetComponent<InputField>().text, out otherId))
        {
            Util.showMessage(Localization.getPhrase("menu.usernotexist"));
            return;
        }

        if(otherId == Int32.Parse(userId))
        {
            Util.showMessage(Localization.getPhrase("menu.addyourself"));
            return;
        }

        if (hasFriend(otherId))
        {
            Util.showMessage(Localization.getPhrase("menu.alreadyadded"));
            return;
        }

        StartCoroutine(doAddFriend(otherId));
    }

    /// <summary>
    /// Uses deletableFriend and deleteBtn, which a slot's delete button sets before it opens the
    /// confirmation window.
    /// </summary>
    public void removeFriend()
    {
        StartCoroutine(doRemoveFriend(deletableFriend.userid, deleteBtn));
    }

    /// <summary>
    /// Uses the same reply codes as doAcceptRequest; on "5" the list reloads with the friends menu
    /// reopened.
    /// </summary>
    IEnumerator doRemoveFriend(int otherId, GameObject btn)
    {
        setLoading();
        btn.SetActive(false);

        WWWForm hsFm = new WWWForm();
        hsFm.AddField("hash", PlayerPrefs.GetString("socialHash"));
        hsFm.AddField("userid", userId);
        hsFm.AddField("otherid", otherId);

        WWW hs = new WWW(Settings.SOCIAL_URL + "delete-friend.php", hsFm);

        yield return hs;

        if (hs.error != null)
        {
            btn.SetActive(true);
            Util.showMessage("An error occurred.");
            Debug.LogError("Error: " + hs.error);
        }
        else if (hs.text.Equals("1"))
        {
            btn.SetActive(true);
            Util.showMessage(Localization.getPhrase("menu.tryfewseconds"));
        }
        else if (hs.text.Equals("4"))
        {
            btn.SetActive(true);
            Util.showMessage(Localization.getPhrase("menu.invalidrequest"));
        }
        else if (hs.text.Equals("6"))
        {
            btn.SetActive(true);
            Util.showMessage(Localization.getPhrase("menu.usernotexist"));
        }
        else if (hs.text.Equals("5"))
        {
            Util.showMessage(Localization.getPhrase("menu.frienddeleted"));
            loadFriendData(true);
        }
        else
        {
            btn.SetActive(true);
            Util.showMessage("An error occured: " + hs.text);
        }

        setLoading();
    }

    /// <summary>
    /// Only the main menu has the add button and loading panel; in game btn stays null, and the
    /// final mainMenu check keeps it from being used.
    /// </summary>
    IEnumerator doAddFriend(int otherId)
    {
        GameObject btn = null;

        if (mainMenu) {
            setLoading();
            btn = GameObject.Find("AddBtn");
            btn.SetActive(false);
        }

        WWWForm hsFm = new WWWForm();
        hsFm.AddField("hash", PlayerPrefs.GetString("socialHash"));
        hsFm.AddField("userid", userId);
        hsFm.AddField("otherid", otherId);

        WWW hs = new WWW(Settings.SOCIAL_URL + "add-friend.php", hsFm);

        yield return hs;

        if(hs.error != null)
        {
            Util.showMessage("An error occurred.");
            Debug.LogError("Error: "+hs.error);
        }
        else if(hs.text.Equals("1"))
        {
            Util.showMessage(Localization.getPhrase("menu.tryfewseconds"));
        }
        else if(hs.text.Equals("2"))
        {
            Util.showMessage(Localization.getPhrase("menu.friendsfull"));
        }
        else if (hs.text.Equals("3"))
        {
            Util.showMessage(Localization.getPhrase("menu.otherfriendsfull"));
        }
        else if (hs.text.Equals("4"))
        {
            Util.showMessage(Localization.getPhrase("menu.alreadyadded"));
        }
        else if (hs.text.Equals("6"))
        {
            Util.showMessage(Localization.getPhrase("menu.usernotexist"));
        }
        else if (hs.text.Equals("5"))
        {
            Util.showMessage(Localization.getPhrase("menu.requestsent"));
            // Passing mainMenu reopens and rebuilds the friends menu only in the menu; in game the
            // data refreshes silently.
            loadFriendData(mainMenu);
        }
        else
        {
            Util.showMessage("An error occured: "+hs.text);
        }

        if (mainMenu)
        {
            setLoading();
            btn.SetActive(true);
        }
    }

    /// <summary>
    /// Ignores needsBackup, unlike backupData, so it uploads whenever signed in.
    /// </summary>
    public void tryBackupData()
    {
        if (!signedIn)
            return;

        StartCoroutine(doBackupData());
    }

    public void backupData()
    {
        if (!needsBackup)
            return;

        if (!signedIn)
            return;

        Debug.LogWarning("BACKUP DATA");
        StartCoroutine(doBackupData());
    }

    /// <summary>
    /// Uploads rank, prestige, display name and an 8x8 icon cut from the current skin texture.
    /// </summary>
    IEnumerator doBackupData()
    {
        WWWForm hsFm = new WWWForm();
        hsFm.AddField("hash", PlayerPrefs.GetString("socialHash"));
        hsFm.AddField("userid", userId);
        hsFm.AddField("rank", Saving.getValue("level"));
        hsFm.AddField("prestige", Saving.getValue("prestige"));
        hsFm.AddField("display_name", Saving.getValue("name"));

        if(Saving.getValue("useCustomSkin").Equals("true"))
        {
            CustomSkin cSkin = SkinCreator.getCustomSkin(Saving.getValue("character"));
            print("Data: "+ cSkin.data);
            // Custom skin data is base64 text of an encoded image; LoadImage replaces the 64x32
            // placeholder size with the decoded image's size.
            byte[] bytes = Convert.FromBase64String(cSkin.data);

            Texture2D texture = new Texture2D(64, 32);
            texture.LoadImage(bytes);
            texture.filterMode = FilterMode.Point;
            texture.Apply();

            Texture2D icon = new Texture2D(8, 8);
            // Copies the 8x8 block whose bottom-left pixel is (8, 16); Unity counts texture rows
            // from the bottom.
            icon.SetPixels(0, 0, 8, 8, texture.GetPixels(8, 16, 8, 8));
            icon.filterMode = FilterMode.Point;
            icon.Apply();

            hsFm.AddField("pic", SkinCreator.instance.textureToString(icon));
        }
        else
        {
            // Built-in skins load from Resources as the character name plus "Skin" and pass
            // through copyTexture before their pixels are read.
            Texture2D texture = SkinCreator.instance.copyTexture(Resources.Load<Texture2D>(Saving.getValue("character") + "Skin"));
            
            Texture2D icon = new Texture2D(8, 8);
            icon.SetPixels(0, 0, 8, 8, texture.GetPixels(8, 16, 8, 8));
            icon.filterMode = FilterMode.Point;
            icon.Apply();

            hsFm.AddField("pic", SkinCreator.instance.textureToString(icon));
        }

        WWW hs = new WWW(Settings.SOCIAL_URL + "backup-data.php", hsFm);

        yield return hs;

        if (hs.error != null)
        {
            Debug.LogError("Error: "+ hs.error);
        }
        else
        {
            Debug.LogWarning("Successfully backed up data: " + hs.text);
            // Cleared only on success, so after a failed upload backupData will try again.
            needsBackup = false;
        }
    }

    /// <summary>
    /// When not signed in, it starts sign-in and hides the button instead of opening anything.
    /// Otherwise the Loading menu shows until doLoadFriendData opens Friends.
    /// </summary>
    public void loadFriendsListUI()
    {
        if (!signedIn)
        {
            signIn();
            friendsBtn.SetActive(false);
            return;
        }
        loadFriendData(true);
        MenuHandler.instance.openMenu("Loading");
    }

    /// <summary>
    /// Rebuilds the friends tab: it clears old slots, sorts a copy of the list and adds a slot for
    /// each entry that isn't an incoming request.
    /// </summary>
    public void populateFriendsList()
    {
        Util.getText("FriendCount").text = "Friends: (" + this.friends.Count + "/40)";
        Util.getText("YourUserID").text = "User ID: " + userId;

        Transform friendList = GameObject.Find("FriendWindow").transform.GetChild(0).FindChild("FriendContent");

        // Destroy takes effect at the end of the frame, so childCount and child indices stay
        // stable during this loop.
        for (int i = 0; i < friendList.childCount; i++)
        {
            if (friendList.GetChild(i) != null)
                Destroy(friendList.GetChild(i).gameObject);
        }

        // Sorting a copy leaves the order of the friends field unchanged.
        Friend[] friends = this.friends.ToArray();
        Array.Sort(friends, new FriendSorter());

        int pos = 0;

        for(int i=0;i<friends.Length;i++)
        {
            if (friends[i].status == Friend.Status.REQUEST)
                continue;

            // Slots stack downward 117.6 units apart; the third shown slot (pos 2) sits at y =
            // -235.2.
            Transform friendSlot = Instantiate(Resources.Load<GameObject>("FriendSlot"), new Vector3(0, pos * -117.6f, 0), Quaternion.identity).transform;
            friendSlot.SetParent(friendList);
            friendSlot.GetComponent<RectTransform>().anchoredPosition = new Vector3(0, pos * -117.6f, 0);
            friendSlot.GetComponent<RectTransform>().localScale = new Vector3(1, 1, 1);

            Friend friend = friends[i];

            // picture holds base64 text of an encoded image, as uploaded by doBackupData; text
            // that isn't valid base64 throws FormatException.
            byte[] bytes = Convert.FromBase64String(friend.picture);

            Texture2D image = new Texture2D(8, 8);
            image.LoadImage(bytes);
            image.filterMode = FilterMode.Point;
            image.Apply();

            friendSlot.GetChild(0).GetChild(0).GetComponent<Image>().sprite = Sprite.Create(image, new Rect(0, 0, 8, 8), new Vector2(0, 0));
            friendSlot.GetChild(1).GetComponent<Text>().text = friend.displayName;
            friendSlot.GetChild(2).GetComponent<Text>().text = "Rank " + friend.rank;
            friendSlot.GetChild(3).GetComponent<Image>().sprite = Ranking.getRankIcon(friend.prestige, friend.rank);

            // INGAME friends first get the online label here, and the block below then overwrites
            // it with the in-game label.
            if (friend.status == Friend.Status.ONLINE || friend.status == Friend.Status.INGAME)
            {
                friendSlot.GetChild(4).GetComponent<Text>().text = Localization.getPhrase("menu.online").ToUpper();
                friendSlot.GetChild(4).GetComponent<Text>().color = Color.green;
            }
            else if (friend.status == Friend.Status.PENDING)
            {
                friendSlot.GetChild(4).GetComponent<Text>().text = Localization.getPhrase("menu.pending").ToUpper();
                friendSlot.GetChild(4).GetComponent<Text>().color = Color.grey;
            }
            else
            {
                friendSlot.GetChild(4).GetComponent<Text>().text = Localization.getPhrase("menu.offline").ToUpper();
                friendSlot.GetChild(4).GetComponent<Text>().color = Color.red;
            }

            if (friend.status == Friend.Status.INGAME)
            {
                friendSlot.GetChild(4).GetComponent<Text>().text = Localization.getPhrase("menu.ingame").ToUpper();
                friendSlot.GetChild(4).GetComponent<Text>().color = Color.green;

                // Child 5 is hidden by default in this tab and is shown only for friends in a
                // game. Pressing it records the room, shows loading and connects to Photon with a
                // version-tagged string.
                friendSlot.GetChild(5).gameObject.SetActive(true);
                // friend and friendSlot are declared inside the loop body, so each listener
                // captures its own slot's values.
                friendSlot.GetChild(5).GetComponent<Button>().onClick.AddListener(() => {
                    joining = true;
                    roomToJoin = friend.currentRoom;
                    setLoading();
                    PhotonNetwork.playerName = Saving.getValue("name");
                    PhotonNetwork.autoJoinLobby = true;
                    PhotonNetwork.ConnectUsingSettings("pixel-strike-3d-" + Settings.VERSION);
                });
            }

            friendSlot.GetChild(6).GetComponent<Button>().onClick.AddListener(() => {
                deletableFriend = friend;
                deleteBtn = friendSlot.GetChild(6).gameObject;

                deleteFriendWindow.SetActive(true);
                Util.getText("DeleteFriendName").text = friend.displayName;
            });

            // Height grows 130 per slot from 100, so after the third slot (pos 2) it is 360. When
            // no slot is built, the height stays as it was.
            friendList.GetComponent<RectTransform>().sizeDelta = new Vector2(412, 100 + pos * 130);

            pos++;
        }
    }

    /// <summary>
    /// Mirror of populateFriendsList for entries with REQUEST status, placed under the window's
    /// second child in server order without sorting; button 5 is relabelled Accept.
    /// </summary>
    public void populateRequestsList()
    {
        Transform friendList = GameObject.Find("FriendWindow").transform.GetChild(1).FindChild("RequestContent");

        for (int i = 0; i < friendList.childCount; i++)
        {
            if (friendList.GetChild(i) != null)
                Destroy(friendList.GetChild(i).gameObject);
        }

        Friend[] friends = this.friends.ToArray();

        int pos = 0;
        for (int i = 0; i < friends.Length; i++)
        {
            if (friends[i].status != Friend.Status.REQUEST)
                continue;

            Transform friendSlot = Instantiate(Resources.Load<GameObject>("FriendSlot"), new Vector3(0, pos * -117.6f, 0), Quaternion.identity).transform;
            friendSlot.SetParent(friendList);
            friendSlot.GetComponent<RectTransform>().anchoredPosition = new Vector3(0, pos * -117.6f, 0);
            friendSlot.GetComponent<RectTransform>().localScale = new Vector3(1, 1, 1);

            Friend friend = friends[i];

            byte[] bytes = Convert.FromBase64String(friend.picture);

            Texture2D image = new Texture2D(8, 8);
            image.LoadImage(bytes);
            image.filterMode = FilterMode.Point;
            image.Apply();

            friendSlot.GetChild(0).GetChild(0).GetComponent<Image>().sprite = Sprite.Create(image, new Rect(0, 0, 8, 8), new Vector2(0, 0));
            friendSlot.GetChild(1).GetComponent<Text>().text = friend.displayName;
            friendSlot.GetChild(2).GetComponent<Text>().text = "Rank " + friend.rank;
            friendSlot.GetChild(3).GetComponent<Image>().sprite = Ranking.getRankIcon(friend.prestige, friend.rank);

            friendSlot.GetChild(4).GetComponent<Text>().text = Localization.getPhrase("menu.pending").ToUpper();
            friendSlot.GetChild(4).GetComponent<Text>().color = Color.grey;

            friendSlot.GetChild(5).gameObject.SetActive(true);
            friendSlot.GetChild(5).GetChild(0).GetComponent<Text>().text = "Accept";
            friendSlot.GetChild(5).GetComponent<Button>().onClick.AddListener(() => {
                acceptRequest(friend.userid, friendSlot.GetChild(5).gameObject);
            });

            friendSlot.GetChild(6).GetComponent<Button>().onClick.AddListener(() => {
                deletableFriend = friend;
                deleteBtn = friendSlot.GetChild(6).gameObject;

                deleteFriendWindow.SetActive(true);
                Util.getText("DeleteFriendName").text = friend.displayName;
            });

            friendList.GetComponent<RectTransform>().sizeDelta = new Vector2(412, 100 + pos * 130);

            pos++;
        }
    }

    /// <summary>
    /// doSetStatus runs this once, when signedIn first turns true. It loads friends silently, marks
    /// a backup as needed and, in game, reports the room and calls GameManager.gameShell.setUserID.
    /// </summary>
    public void onSignedIn()
    {
        Debug.LogWarning("SIGNED IN");

        loadFriendData(false);

        // For a new player the upload is deferred; the flag stays set so a later backupData call
        // will perform it.
        needsBackup = true;

        if (!Saving.newPlayer)
            tryBackupData();

        if (mainMenu)
            friendsBtn.SetActive(true);
            
        if (!mainMenu && !PhotonNetwork.offlineMode)
        {
            setStatus(Status.INGAME, PhotonNetwork.room.name);
            GameManager.gameShell.setUserID();
        }
    }

    /// <summary>
    /// Without a stored id, this creates an account first, and getHash calls signIn again once the
    /// id is stored. Sign-in completes only when the status post returns "1".
    /// </summary>
    public void signIn()
    {
        if (!hasSocial())
        {
            checkHash(false);
            return;
        }
        
        Debug.LogWarning("TRY SIGN IN");
        StartCoroutine(doSetStatus(Status.ONLINE, string.Empty));
    }

    /// <summary>
    /// Resetting the timer pushes the next automatic post a full updateDelay away.
    /// </summary>
    public void updateStatus(Status status)
    {
        Debug.LogWarning("SET STATUS "+status);
        this.status = status;
        timer = 0;
    }

    public void updateCurrentStatus()
    {
        // Outside the menu this reads the current room name, which FixedUpdate only reaches when
        // Photon is online.
        setStatus(this.status, mainMenu ? string.Empty : PhotonNetwork.room.name);
    }

    public void loadFriendData(bool inMenu)
    {
        if (!signedIn)
            return;

        StartCoroutine(doLoadFriendData(inMenu));
    }

    /// <summary>
    /// A successful reply is a ';'-separated list of records, each with eight ':'-separated fields:
    /// id, picture, status, name, room, prestige, level and friendship state. For example,
    /// "12:AAAA:1:Ann:r1:0:5:1" becomes friend 12 with status 1, prestige 0 and level 5. A reply of
    /// "1" or "-1" is an error.
    /// </summary>
    IEnumerator doLoadFriendData(bool inMenu)
    {
        if (mainMenu) setLoading();

        WWWForm hsFm = new WWWForm();
        hsFm.AddField("hash", PlayerPrefs.GetString("socialHash"));
        hsFm.AddField("userid", userId);

        WWW hs = new WWW(Settings.SOCIAL_URL + "get-friends.php", hsFm);

        yield return hs;

        if (hs.error != null)
        {
            Util.showMessage("An error occurred.");
            Debug.LogError("Error: " + hs.error);
            // After a network error the old friend list is kept, because it is cleared only once a
            // reply arrives.
            if (!Saving.newPlayer)
                MenuHandler.instance.openMenu("Main");
        }
        else
        {
            friends.Clear();

            if(!hs.text.Equals("1") && !hs.text.Equals("-1"))
            {
                string[] friendsRaw = hs.text.Split(";".ToCharArray());

                foreach(string friend in friendsRaw)
                {
                    // Skips the empty piece left after a trailing ';' and any record under three
                    // characters.
                    if (friend.Length < 3)
                        continue;

                    string[] data = friend.Split(":".ToCharArray());

                    int userid = Int32.Parse(data[0]);
                    // Standard base64 has no ':', so the picture field cannot split the record.
                    string pic = data[1];
                    int status = Int32.Parse(data[2]);
                    string displayname = data[3];
                    string room = data[4];
                    int prestige = Int32.Parse(data[5]);
                    int level = Int32.Parse(data[6]);
                    int fStatus = Int32.Parse(data[7]);

                    // The friendship state overrides the online status: 0 forces status 3 and 4
                    // forces status 4, while any other value keeps the server status.
                    if (fStatus == 0)
                        status = 3;

                    if (fStatus == 4)
                        status = 4;

                    Friend newFriend = new Friend(userid, pic, status, displayname, room, prestige, level);

                    friends.Add(newFriend);
                }
            }
            else
            {
                Util.showMessage("An error occurred.");
                Debug.LogError("Error loading friends");

                if (!Saving.newPlayer)
                    MenuHandler.instance.openMenu("Main");
            }

            // inMenu opens the Friends menu and rebuilds both tabs from the fresh data.
            if (inMenu)
            {
                MenuHandler.instance.openMenu("Friends");

                populateFriendsList();
                populateRequestsList();
            }

            if (mainMenu)
            {
                // The badge always updates in the menu; the toast appears only when the friends
                // menu isn't being opened.
                int rCount = getRequestCount();

                if (rCount > 0)
                {
                    if (!inMenu)
                        Util.showMessage("You have " + rCount + " new friend requests");

                    requests.SetActive(true);
                    requests.transform.GetChild(0).GetComponent<Text>().text = "" + rCount;
                }
                else
                {
                    requests.SetActive(false);
                }
            }
        }

        // Paired with the setLoading at the start, so on every path the panel returns to its
        // earlier state.
        if(mainMenu) setLoading();
    }

    public int getRequestCount()
    {
        int am = 0;

        for(int i=0;i<friends.Count;i++)
        {
            if (friends[i].status == Friend.Status.REQUEST)
                am++;
        }

        return am;
    }

    public void setStatus(Status status)
    {
        StartCoroutine(doSetStatus(status, string.Empty));
    }

    public void setStatus(Status status, string game)
    {
        StartCoroutine(doSetStatus(status, game));
    }

    /// <summary>
    /// Posts the stored hash, the status as an int and the room name. A reply of "1" records the
    /// status, resets the timer and, on the first success, sets signedIn and runs onSignedIn. Any
    /// other reply leaves signedIn unchanged and re-shows the friends button so the player can
    /// retry.
    /// </summary>
    IEnumerator doSetStatus(Status status, string game)
    {
        WWWForm hsFm = new WWWForm();
        hsFm.AddField("hash", PlayerPrefs.GetString("socialHash"));
        hsFm.AddField("status", (int)status);
        hsFm.AddField("game", game);

        WWW hs = new WWW(Settings.SOCIAL_URL + "set-status.php", hsFm);

        yield return hs;

        if (hs.error != null)
        {
            Debug.LogError("Error: " + hs.error);
            if(mainMenu)
                friendsBtn.SetActive(true);
        }
        else if (hs.text.Equals("1"))
        {
            updateStatus(status);
            if (!signedIn)
            {
                signedIn = true;
                onSignedIn();
            }
        }
        else
        {
            Debug.LogWarning("Recieved: " + hs.text);
            if (mainMenu)
                friendsBtn.SetActive(true);
        }
    }

    /// <summary>
    /// Starts getHash, which requests a brand-new account from the server; it does not check the
    /// stored hash.
    /// </summary>
    public void checkHash(bool newPlayer)
    {
        Debug.LogWarning("CHECK HASH");
        StartCoroutine(getHash(newPlayer));
    }

    /// <summary>
    /// With newPlayer true, no wait message is shown and each outcome returns to the NewPlayer
    /// menu. A successful reply is "id:hash", so "42:abcd" stores id 42 and hash abcd before signIn
    /// posts the status.
    /// </summary>
    IEnumerator getHash(bool newPlayer)
    {
        if(!newPlayer)
        {
            Util.showMessage("Please Wait");
            friendsBtn.SetActive(false);
        }

        Debug.LogWarning("CREATE ACCOUNT");
        WWWForm hsFm2 = new WWWForm();

        // Only an iPhone build reports "ios"; every other platform, including the editor, reports
        // "android".
        hsFm2.AddField("platform", Application.platform == RuntimePlatform.IPhonePlayer ? "ios" : "android");

        WWW hs2 = new WWW(Settings.SOCIAL_URL + "create-user.php", hsFm2);

        yield return hs2;

        if (hs2.error != null)
        {
            Debug.LogError("Error: " + hs2.error);
            if (newPlayer)
                MenuHandler.instance.openMenu("NewPlayer");
            else
                Util.showMessage("An error occurred");
            if (!newPlayer)
                friendsBtn.SetActive(true);
        }
        else if (hs2.text.Equals("1"))
        {
            // "1" means the server refuses another account for now.
            Util.showMessage(Localization.getPhrase("menu.waitaccount"));
            if (newPlayer)
                MenuHandler.instance.openMenu("NewPlayer");
            if (!newPlayer && mainMenu)
                friendsBtn.SetActive(true);
        }
        else
        {
            string id = hs2.text.Split(":".ToCharArray())[0];
            string hash = hs2.text.Split(":".ToCharArray())[1];
            Debug.LogWarning("Account created: " + id);
            PlayerPrefs.SetString("socialID", id);
            PlayerPrefs.SetString("socialHash", hash);
            this.hash = hash;
            userId = id;

            if (newPlayer)
                MenuHandler.instance.openMenu("NewPlayer");

            signIn();
        }
    }

    /// <summary>
    /// Posts the stored hash to check-user. "1" means wait, and "-1" creates an account whose whole
    /// reply becomes the id. Any other reply is "id:savedata": a new player gets that save data
    /// written to disk and loaded, while an existing player only stores the id.
    /// </summary>
    IEnumerator doCheckHash(bool newPlayer)
    {
        if (!newPlayer)
        {
            Util.showMessage("Please Wait");
            friendsBtn.SetActive(false);
        }

        WWWForm hsFm = new WWWForm();
        hsFm.AddField("hash", PlayerPrefs.GetString("socialHash"));

        WWW hs = new WWW(Settings.SOCIAL_URL + "check-user.php", hsFm);

        yield return hs;

        if(hs.error != null)
        {
            if (!newPlayer)
                friendsBtn.SetActive(true);
            Util.showMessage("An error occured");
        }
        else if(hs.text.Equals("1"))
        {
            Util.showMessage(Localization.getPhrase("menu.waitaccount"));
            if (newPlayer)
                MenuHandler.instance.openMenu("NewPlayer");
            if(!newPlayer)
                friendsBtn.SetActive(true);
        }
        else if (hs.text.Equals("-1"))
        {
            Debug.LogWarning("CREATE ACCOUNT");
            WWWForm hsFm2 = new WWWForm();
            hsFm2.AddField("hash", PlayerPrefs.GetString("socialHash"));
            hsFm2.AddField("platform", Application.platform == RuntimePlatform.IPhonePlayer ? "ios" : "android");

            WWW hs2 = new WWW(Settings.SOCIAL_URL + "create-user.php", hsFm2);

            yield return hs2;

            if(hs2.error != null)
            {
                Debug.LogError("Error: "+hs2.error);
                if (newPlayer)
                    MenuHandler.instance.openMenu("NewPlayer");
                else
                    Util.showMessage("An error occurred");
                if (!newPlayer)
                    friendsBtn.SetActive(true);
            }
            else if (hs2.text.Equals("1"))
            {
                Util.showMessage(Localization.getPhrase("menu.waitaccount"));
                if (newPlayer)
                    MenuHandler.instance.openMenu("NewPlayer");
                if (!newPlayer && mainMenu)
                    friendsBtn.SetActive(true);
            }
            else
            {
                Debug.LogWarning("Account created: " + hs2.text);
                PlayerPrefs.SetString("socialID", hs2.text);
                userId = hs2.text;

                if(newPlayer)
                    MenuHandler.instance.openMenu("NewPlayer");

                signIn();
            }
        }
        else
        {
            if (newPlayer)
            {
                Debug.LogWarning("LOAD ACCOUNT");

                // StreamWriter replaces the file's contents with the downloaded save text.
                System.IO.StreamWriter sr = new System.IO.StreamWriter(Saving.savePath);
                sr.Write(hs.text.Split(":".ToCharArray())[1]);
                sr.Close();

                PlayerPrefs.SetString("socialID", hs.text.Split(":".ToCharArray())[0]);
                userId = PlayerPrefs.GetString("socialID");

                // Loading happens before saveGame, so the downloaded data is what gets saved, and
                // signIn then runs with the restored id.
                Saving.loadGame(false);
                MenuHandler.instance.openMenu("Main");
                Saving.saveGame(true);
                signIn();
                MenuHandler.instance.refreshInfo();
            }
            else
            {
                PlayerPrefs.SetString("socialID", hs.text.Split(":".ToCharArray())[0]);
                userId = PlayerPrefs.GetString("socialID");
                signIn();
            }
        }
    }

    public void acquireHash()
    {
        StartCoroutine(doAcquireHash());
    }

    /// <summary>
    /// Stores the whole reply as the id and stores no hash, unlike getHash.
    /// </summary>
    IEnumerator doAcquireHash()
    {
        WWWForm hsFm = new WWWForm();
        hsFm.AddField("hash", PlayerPrefs.GetString("socialHash"));
        hsFm.AddField("platform", Application.platform == RuntimePlatform.IPhonePlayer ? "ios" : "android");

        WWW hs = new WWW(Settings.SOCIAL_URL + "create-user.php", hsFm);

        yield return hs;

        if (hs.error != null)
        {
            Util.showMessage("An error occured");
        }
        else if(hs.text.Equals("1"))
        {
            Util.showMessage("Please wait before setting up another account");
        }
        else
        {
            PlayerPrefs.SetString("socialID", hs.text);
            userId = hs.text;
        }
    }

    /// <summary>
    /// Checks only that the key exists, not that the id is valid on the server.
    /// </summary>
    public bool hasSocial()
    {
        return PlayerPrefs.HasKey("socialID");
    }

    /// <summary>
    /// Sorts by status in descending integer order, so a friend with status 2 comes before one with
    /// status 0. A null on either side compares as equal, and a non-Friend argument fails at the
    /// cast.
    /// </summary>
    public class FriendSorter : IComparer
    {
        public int Compare(object a, object b) {
            Friend friendA = (Friend)a;
            Friend friendB = (Friend)b;

            if (friendA == null) return 0;
            if (friendB == null) return 0;

            int valueA = (int) friendA.status;
            int valueB = (int) friendB.status;

            if (valueA < valueB)
                return 1;
            if (valueA > valueB)
                return -1;
            return 0;
        }
    }
}
