// The host's part of Unity's scene files: builds the objects, components, fields and prefabs of the
// scenes login, lobby, inroom and pay, and wires each button to its handler as onClick would be.
using System;
using Facebook.Unity.Example;
using tangkas;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.Events;
using UnityEngine.UI;

public static class Scenes
{
    /// <summary>
    /// Called by the engine with the scene name given to LoadScene, and builds that scene's
    /// objects. The "pay" scene is a single object carrying the Pay component.
    /// </summary>
    public static void Build(string scene)
    {
        switch (scene)
        {
            case "login": Login(); break;
            case "lobby": Lobby(); break;
            case "inroom": InRoom(); break;
            case "pay": Obj("Pay").AddComponent(typeof(Pay)); break;
            default: Engine.Output("no scene " + scene); break;
        }
    }

    /// <summary>
    /// Creates an object, parents it without changing its local transform values, and sets its
    /// active flag last, after parenting.
    /// </summary>
    static GameObject Obj(string name, Transform parent = null, bool active = true)
    {
        var go = new GameObject(name);
        if (parent != null) go.transform.SetParent(parent, false);
        go.SetActive(active);
        return go;
    }

    /// <summary>
    /// Builds a root object and passes it to Engine.MakeAsset. Every caller stores the result as a
    /// template: RoomRow, FriendRow, ChatLine and Card.
    /// </summary>
    static GameObject Asset(string name)
    {
        GameObject go = Obj(name);
        Engine.MakeAsset(go);
        return go;
    }

    static Text Label(string name, Transform parent, string text = "", bool active = true)
    {
        Text t = Obj(name, parent, active).AddComponent<Text>();
        t.text = text;
        return t;
    }

    /// <summary>
    /// Button objects are named after the handler they call, and those names are what the click
    /// command looks up. A null handler, as the AddFriend buttons pass, adds no listener.
    /// </summary>
    static Button Btn(string name, Transform parent, UnityAction handler, bool active = true)
    {
        Button b = Obj(name, parent, active).AddComponent<Button>();
        if (handler != null) b.onClick.AddListener(handler);
        return b;
    }

    static InputField Field(string name, Transform parent)
    {
        return Obj(name, parent).AddComponent<InputField>();
    }

    static Image Img(string name, Transform parent, bool active = true)
    {
        return Obj(name, parent, active).AddComponent<Image>();
    }

    /// <summary>
    /// Puts a Text on the same object before the Stopwatch component is added.
    /// </summary>
    static Stopwatch Watch(string name, Transform parent, bool active = true)
    {
        GameObject go = Obj(name, parent, active);
        go.AddComponent<Text>();
        return go.AddComponent<Stopwatch>();
    }

    /// <summary>
    /// With a sprite name, the renderer gets a new Sprite of that name; without one, the renderer
    /// starts empty.
    /// </summary>
    static SpriteRenderer Sprite(GameObject go, string sprite = null)
    {
        SpriteRenderer r = go.AddComponent<SpriteRenderer>();
        if (sprite != null) r.sprite = new Sprite(sprite);
        return r;
    }

    static void Common()
    {
        // User and Room are created only when no object of that name is found, so loading another
        // scene does not duplicate them.
        if (GameObject.Find("User") == null) Obj("User").AddComponent<User>();
        if (GameObject.Find("Room") == null) Obj("Room").AddComponent<Room>();
        // The Sound object, unlike User and Room, is built every time. Its "click" and "slide"
        // audio children exist before the Sound component is attached; RoomList plays
        // Sound.instance.click.
        GameObject sound = Obj("Sound");
        Obj("click", sound.transform).AddComponent<AudioSource>();
        Obj("slide", sound.transform).AddComponent<AudioSource>();
        sound.AddComponent<Sound>();
    }

    /// <summary>
    /// Of the Login canvas's panels, only panelLogin starts active; the register, message and quit
    /// panels and the loading object start hidden.
    /// </summary>
    static void Login()
    {
        Common();
        Obj("Notif").AddComponent<Notif>();
        GameObject canvas = Obj("Login");
        Login login = canvas.AddComponent<Login>();
        // Login and FBholder share the canvas object, and the FBlogin button calls into the
        // FBholder.
        FBholder fb = canvas.AddComponent<FBholder>();
        Transform c = canvas.transform;

        login.panelLogin = Obj("panelLogin", c);
        Transform p = login.panelLogin.transform;
        login.username = Field("username", p);
        login.password = Field("password", p);
        Btn("OnClickLogin", p, login.OnClickLogin);
        Btn("OnClickPanelRegister", p, login.OnClickPanelRegister);
        Btn("FBlogin", p, fb.FBlogin);
        fb.profilePic = Img("profilePic", p);
        fb.text = Label("text", p);
        fb.t = Label("t", p);

        login.panelRegister = Obj("panelRegister", c, false);
        p = login.panelRegister.transform;
        login.registerUsername = Field("registerUsername", p);
        login.registerPassword = Field("registerPassword", p);
        login.registerConfPassword = Field("registerConfPassword", p);
        Btn("OnClickRegister", p, login.OnClickRegister);
        Btn("OnClickBack", p, login.OnClickBack);

        login.panelMessage = Obj("panelMessage", c, false);
        login.message = Label("message", login.panelMessage.transform);
        Btn("OnClickClose", login.panelMessage.transform, login.OnClickClose);

        login.panelQuit = Obj("panelQuit", c, false);
        Btn("ButtonQuit", login.panelQuit.transform, login.ButtonQuit);
        Btn("ButtonCancelQUit", login.panelQuit.transform, login.ButtonCancelQUit);
        login.loading = Obj("loading", c, false);
    }

    static void Lobby()
    {
        Common();
        GameObject lobby = Obj("Lobby");
        UiMgrLobby ui = lobby.AddComponent<UiMgrLobby>();
        FireBasePlayer fbp = lobby.AddComponent<FireBasePlayer>();
        EnterRoom enter = lobby.AddComponent<EnterRoom>();
        lobby.AddComponent<SettingData>();
        lobby.AddComponent<UpdateDuitWin>();
        BeliDuit beli = lobby.AddComponent<BeliDuit>();
        UserDataLoader loader = lobby.AddComponent<UserDataLoader>();
        lobby.AddComponent<BackToRoom>();

        // The lobby's scripts all sit on one object. UiMgrLobby and FireBasePlayer are given
        // references to each other here.
        ui.CanvasMenu = Obj("CanvasMenu");
        Transform c = ui.CanvasMenu.transform;
        ui.FBSscript = fbp;
        fbp.uimgrScript = ui;
        loader.name = Label("name", c);
        loader.duit = Label("duit", c);
        loader.gems = Label("gems", c);
        loader.menang = Label("menang", c);
        loader.kalah = Label("kalah", c);
        fbp.m = Label("m", c);
        fbp.LogText = Label("LogText", c);
        fbp.JumlahRoomText = Label("JumlahRoomText", c);
        fbp.t = Label("t", c);
        fbp.p = Label("p", c);
        fbp.n = Label("n", c);
        fbp.x = Label("x", c);
        Btn("OnClickShop", c, ui.OnClickShop);
        Btn("OnClickSetting", c, ui.OnClickSetting);
        Btn("OnClickSocial", c, ui.OnClickSocial);
        Btn("ButtonPanelBeliDuit", c, beli.ButtonPanelBeliDuit);
        Btn("ButtonPanelLogout", c, ui.ButtonPanelLogout);
        // The change-nickname button is kept as a GameObject field on the UI manager.
        ui.buttonChangeNickname = Btn("ButtonPanelChangeNickname", c, ui.ButtonPanelChangeNickname).gameObject;

        ui.PanelTableList = Obj("PanelTableList", c);
        Transform p = ui.PanelTableList.transform;
        Btn("OnClickRoomSmall", p, ui.OnClickRoomSmall);
        Btn("OnClickRoomMedium", p, ui.OnClickRoomMedium);
        Btn("OnClickRoombig", p, ui.OnClickRoombig);

        ui.PanelRoomList = Obj("PanelRoomList", c, false);
        p = ui.PanelRoomList.transform;
        Btn("OnClickJumlah", p, ui.OnClickJumlah);
        Btn("OnClickKembali", p, ui.OnClickKembali);
        // The room list container starts with a header label as its first child. It serves both as
        // FireBasePlayer's roomList and as the UI manager's parent for room rows.
        fbp.roomList = Obj("roomList", p);
        Label("roomListHeader", fbp.roomList.transform, "rooms");
        ui.ParrentRoomList = fbp.roomList.transform;
        ui.PanelRoomList.AddComponent<Table>().fbasePlayer = fbp;
        // The room-row template gets its Button before RoomList, so RoomList.Awake finds the
        // Button it attaches its click handler to. The roomNumber label is the template's first
        // child, which RoomList.Start writes the number into.
        ui.PrefabsRoomList = Asset("RoomRow");
        ui.PrefabsRoomList.AddComponent<Button>();
        ui.PrefabsRoomList.AddComponent<RoomList>();
        Label("roomNumber", ui.PrefabsRoomList.transform);

        // The same panel object is assigned to both the UI manager and EnterRoom, so either
        // script's show or hide acts on one shared panel.
        ui.panelJumlahPemain = enter.panelJumlahPemain = Obj("panelJumlahPemain", c, false);
        p = ui.panelJumlahPemain.transform;
        // The player count starts at "2" with the minus button inactive.
        ui.jumlahText = Label("jumlahText", p, "2");
        ui.plus = Btn("OnClickPlus", p, ui.OnClickPlus);
        ui.min = Btn("OnClickMin", p, ui.OnClickMin, false);
        Btn("OnClickCreateRoom", p, ui.OnClickCreateRoom);
        Btn("OnClickBack", p, ui.OnClickBack);

        ui.panelWaiting = enter.panelWaiting = Obj("panelWaiting", c, false);
        p = ui.panelWaiting.transform;
        enter.textPemain = Label("textPemain", p);
        // The waiting panel's stopwatch object doubles as EnterRoom's enter-room timer, and
        // maxTime is set to 15.
        enter.stopWatch = Watch("stopWatch", p);
        enter.timerEnterRoom = enter.stopWatch.gameObject;
        enter.maxTime = 15;
        enter.playButton = Btn("OnClickStartGame", p, enter.OnClickStartGame);
        Btn("OnClickQuit", p, enter.OnClickQuit);
        enter.panelLoading = Obj("panelLoading", c, false);

        ui.panelShop = Obj("panelShop", c, false);
        Btn("OnClickCloseShop", ui.panelShop.transform, ui.OnClickCloseShop);

        ui.panelSetting = Obj("panelSetting", c, false);
        p = ui.panelSetting.transform;
        Button mute = Btn("Mute", p, ui.Mute);
        // The check mark is a child of the Mute button, held by the UI manager as a GameObject.
        ui.check = Label("check", mute.transform, "✓").gameObject;
        Btn("About", p, ui.About);
        Btn("OnClickCloseSetting", p, ui.OnClickCloseSetting);

        ui.panelBeliDuit = beli.panelBeliDuit = Obj("panelBeliDuit", c, false);
        p = ui.panelBeliDuit.transform;
        // The purchase panel starts at 500 duit for 1 gem, with DuitMin made non-interactable
        // below.
        beli.duitText = Label("duitText", p, "500");
        beli.gemText = Label("gemText", p, "1");
        beli.buttonPlus = Btn("DuitPlus", p, beli.DuitPlus);
        beli.buttonMin = Btn("DuitMin", p, beli.DuitMin);
        beli.buttonMin.interactable = false;
        Btn("ConfirmPanel", p, beli.ConfirmPanel);
        Btn("ButtonClosePanelBeliDuit", p, beli.ButtonClosePanelBeliDuit);
        beli.panelConfirm = Obj("panelConfirm", p, false);
        p = beli.panelConfirm.transform;
        beli.confirmDuit = Label("confirmDuit", p);
        beli.confirmGem = Label("confirmGem", p);
        beli.buttonBuy = Btn("ButtonBuy", p, beli.ButtonBuy);
        Btn("CloseConfirm", p, beli.CloseConfirm);

        Social(c, ui);

        ui.panelChangeNickname = Obj("panelChangeNickname", c, false);
        p = ui.panelChangeNickname.transform;
        ui.inputChangeNickname = Field("inputChangeNickname", p);
        Btn("ButtonNewNickname", p, ui.ButtonNewNickname);
        Btn("ButtonCancelNickname", p, ui.ButtonCancelNickname);
        // The nickname-taken notice is nested inside the change-nickname panel, so it is visible
        // only while that panel is active.
        ui.panelNickanameTaken = Obj("panelNickanameTaken", p, false);
        Label("nicknameMessage", ui.panelNickanameTaken.transform);
        Btn("ButtonCloseNicknameTaken", ui.panelNickanameTaken.transform, ui.ButtonCloseNicknameTaken);

        ui.panelLogout = Obj("panelLogout", c, false);
        Btn("ButtonLogout", ui.panelLogout.transform, ui.ButtonLogout);
        Btn("ButtonCancelLogout", ui.panelLogout.transform, ui.ButtonCancelLogout);
        ui.panelQuit = Obj("panelQuit", c, false);
        Btn("ButtonQUit", ui.panelQuit.transform, ui.ButtonQUit);
        Btn("ButtonCancelQuit", ui.panelQuit.transform, ui.ButtonCancelQuit);
    }

    /// <summary>
    /// Builds the social panel: a friend list and a chat room share the panel object, and both
    /// templates are wired to four shared images.
    /// </summary>
    static void Social(Transform c, UiMgrLobby ui)
    {
        ui.panelSocial = Obj("panelSocial", c, false);
        Transform p = ui.panelSocial.transform;
        FriendList friends = ui.panelSocial.AddComponent<FriendList>();
        ChatRoom chat = ui.panelSocial.AddComponent<ChatRoom>();
        // These colour and highlight images start inactive and belong to the panel. The friend-row
        // and chat-line templates point at them, so every row made from a template shares the same
        // four images.
        Image colorButton = Img("colorButton", p, false);
        colorButton.color = new Color(1, 0.8f, 0);
        Image colorButton2 = Img("colorButton2", p, false);
        Image highlight = Img("highlight", p, false);
        Image highlight2 = Img("highlight2", p, false);
        highlight2.color = new Color(0.5f, 1, 0.5f);

        friends.friendContent = Obj("friendContent", p);
        friends.friendPrefab = Asset("FriendRow");
        // The friend-row template is deactivated before its components are added.
        friends.friendPrefab.SetActive(false);
        friends.friendPrefab.AddComponent<Image>();
        friends.friendPrefab.AddComponent<Button>();
        FriendButton row = friends.friendPrefab.AddComponent<FriendButton>();
        row.colorButton = colorButton;
        row.colorButton2 = colorButton2;
        Obj("icon", friends.friendPrefab.transform);
        Obj("frame", friends.friendPrefab.transform);
        Label("friendName", friends.friendPrefab.transform);

        chat.chatRoomName = Label("chatRoomName", p);
        chat.content = Obj("content", p).transform;
        // The chat-line template carries its own lineHighlight image and message label, as well as
        // the panel's shared highlight images.
        GameObject line = Asset("ChatLine");
        ChatComponent lineChat = line.AddComponent<ChatComponent>();
        lineChat.thisHighlight = Img("lineHighlight", line.transform);
        lineChat.text = Label("message", line.transform);
        lineChat.highlight = highlight;
        lineChat.highlight2 = highlight2;
        chat.chatPrefab = lineChat;
        GameObject scroll = Obj("scroll", p);
        // The scroll drag component is given a Scrollbar on a child object.
        chat.scrolldrag = scroll.AddComponent<ScrollDrag>();
        chat.scrolldrag.scrollbar = Obj("scrollbar", scroll.transform).AddComponent<Scrollbar>();
        chat.sendChatText = Field("sendChatText", p);
        Btn("SendChat", p, chat.SendChat);
        Btn("ButtonPanelDeleteFriend", p, chat.ButtonPanelDeleteFriend);
        Btn("ButtonCloseSocial", p, ui.ButtonCloseSocial);
        chat.panelDeleteFriend = Obj("panelDeleteFriend", p, false);
        Label("deleteName", Obj("deleteBox", chat.panelDeleteFriend.transform).transform);
        Btn("ButtonDeleteFriend", chat.panelDeleteFriend.transform, chat.ButtonDeleteFriend);
        Btn("ButtonCancelDeleteFriend", chat.panelDeleteFriend.transform, chat.ButtonCancelDeleteFriend);
    }

    /// <summary>
    /// World positions of the four seats, indexed by seat number, at distance 10 from the origin:
    /// below, right, above and left.
    /// </summary>
    static readonly Vector3[] seatPositions = { new Vector3(0, -10, 0), new Vector3(10, 0, 0), new Vector3(0, 10, 0), new Vector3(-10, 0, 0) };
    /// <summary>
    /// The matching card-placing spots for each seat, on the same sides but at distance 3.
    /// </summary>
    static readonly Vector3[] placePositions = { new Vector3(0, -3, 0), new Vector3(3, 0, 0), new Vector3(0, 3, 0), new Vector3(-3, 0, 0) };

    /// <summary>
    /// Builds the game table: manager scripts on one object, then four seats, the deck, the cangkul
    /// pile, the click input and the end-of-game and quit panels.
    /// </summary>
    static void InRoom()
    {
        Common();
        // The card template is registered in Resources.prefabs before any game manager component
        // is added.
        CardPrefab();
        GameObject gm = Obj("_GameManager");
        gm.AddComponent<UpdateDuitWin>();
        FireBaseCard fbaseCard = gm.AddComponent<FireBaseCard>();
        FireBaseData fbaseData = gm.AddComponent<FireBaseData>();
        gm.AddComponent<Turn>();
        Timer timer = gm.AddComponent<Timer>();
        gm.AddComponent<AutoMove>();
        Rematch rematch = gm.AddComponent<Rematch>();
        UiPanel ui = gm.AddComponent<UiPanel>();
        gm.AddComponent<RoomCount>();
        gm.AddComponent<SettingData>();

        GameObject table = Obj("Table");
        Transform c = table.transform;
        fbaseData.places = Obj("places", c);
        for (int s = 0; s < 4; s++)
        {
            GameObject profile = Obj("profile" + s, c);
            Text name = Label("name" + s, profile.transform);
            // Each AddFriend button is a child of its seat's name label and has no onClick
            // listener; only the AddFriend component is added to it.
            Btn("AddFriend" + s, name.transform, null).gameObject.AddComponent<AddFriend>();
            Text duit = Label("duit" + s, profile.transform);
            // Each seat's stopwatch is stored in Timer's stopwatch array at that seat's index and
            // starts inactive.
            timer.stopwatch[s] = Watch("stopwatch" + s, profile.transform, false);

            GameObject seat = Obj("Player" + s, c);
            // The seat object, and below its Place, get the tag "Player<s>". Commands.Name uses
            // that tag to decide whether cards under it are renamed.
            seat.tag = "Player" + s;
            seat.transform.position = seatPositions[s];
            Obj("seat" + s, seat.transform);
            Sync sync = seat.AddComponent<Sync>();
            sync.player = true;
            // The seat's Sync and its place's Sync hold the same name and duit labels from that
            // seat's profile.
            sync.name = name;
            sync.duit = duit;
            // Seat 0 is the one handed to FireBaseCard as its player object.
            if (s == 0) fbaseCard.player = seat;

            GameObject place = Obj("Place" + s, fbaseData.places.transform);
            place.tag = "Player" + s;
            place.transform.position = placePositions[s];
            Sprite(place);
            sync = place.AddComponent<Sync>();
            sync.place = true;
            sync.name = name;
            sync.duit = duit;
        }

        GameObject deck = Obj("Deck", c);
        // The deck and the cangkul pile are both tagged "Player0", like seat 0.
        deck.tag = "Player0";
        deck.transform.position = new Vector3(-2, 0, 0);
        Sprite(deck, "back");
        // The deck's collider is the same 0.45 × 0.6 size as a card's.
        deck.AddComponent<Collider2D>().size = new Vector2(0.45f, 0.6f);
        GameObject deckHighlight = Obj("deckHighlight", deck.transform, false);
        Sprite(deckHighlight, "highlight");
        Sync deckSync = deck.AddComponent<Sync>();
        deckSync.deck = true;
        // The loop above has already created "name0" and "duit0", so the deck's Sync reuses seat
        // 0's labels.
        deckSync.name = GameObject.Find("name0").GetComponent<Text>();
        deckSync.duit = GameObject.Find("duit0").GetComponent<Text>();
        CardModel model = deck.AddComponent<CardModel>();
        model.fbaseCard = fbaseCard;
        model.fbaseData = fbaseData;
        model.highlight = deckHighlight;
        // Each suit gets 13 face sprites; each joker array holds a single sprite.
        model.DIAMONDS = Faces("DIAMONDS");
        model.CLOVERS = Faces("CLOVERS");
        model.HEARTS = Faces("HEARTS");
        model.SPADES = Faces("SPADES");
        model.JOKERRED = new[] { new Sprite("JOKER RED") };
        model.JOKERBLACK = new[] { new Sprite("JOKER BLACK") };
        model.cardBack = new Sprite("back");

        // The cangkul pile starts with an empty sprite, and its highlight child is active, unlike
        // the deck's.
        GameObject cangkul = Obj("Cangkul", c);
        cangkul.tag = "Player0";
        cangkul.transform.position = new Vector3(2, 0, 0);
        Sprite(cangkul);
        Sprite(Obj("cangkulHighlight", cangkul.transform), "highlight");
        Sync cangkulSync = cangkul.AddComponent<Sync>();
        cangkulSync.cangkul = true;
        cangkulSync.name = deckSync.name;
        cangkulSync.duit = deckSync.duit;

        GameObject input = Obj("Click");
        Click click = input.AddComponent<Click>();
        click.eventSystem = Obj("EventSystem").AddComponent<EventSystem>();
        // Click starts with an empty panel list.
        click.panel = new GameObject[0];
        click.layerMask = new LayerMask { value = 1 }; // the cards' layer, Default

        ui.timer = timer;
        Btn("OnClickQuitMenu", c, ui.OnClickQuitMenu);
        ui.panelQuit = Img("panelQuit", c, false);
        Btn("OnClickQuitFromGame", ui.panelQuit.transform, ui.OnClickQuitFromGame);
        Btn("OnClickCancel", ui.panelQuit.transform, ui.OnClickCancel);
        ui.panelMenang = Obj("panelMenang", c, false);
        Label("menangText", ui.panelMenang.transform, "you win");
        // The win panel and the lose panel each hold a button named OnClickRematch. A click
        // command reaches whichever one comes first among the active objects.
        ui.buttonRematchMenang = Btn("OnClickRematch", ui.panelMenang.transform, ui.OnClickRematch).gameObject;
        Btn("OnClickKeluar", ui.panelMenang.transform, ui.OnClickKeluar);
        ui.panelKalah = Obj("panelKalah", c, false);
        Label("kalahText", ui.panelKalah.transform, "you lose");
        ui.buttonRematchKalah = Btn("OnClickRematch", ui.panelKalah.transform, ui.OnClickRematch).gameObject;
        Btn("OnClickKeluar", ui.panelKalah.transform, ui.OnClickKeluar);
        ui.panelImageRematch = Img("panelImageRematch", c, false);
        ui.panelrematch = Obj("panelrematch", ui.panelImageRematch.transform);
        ui.stopwatchRematch = Watch("stopwatchRematch", ui.panelrematch.transform);
        ui.textRematch = Label("textRematch", ui.panelrematch.transform, "rematch").gameObject;
        rematch.rematchPanel = ui.panelrematch;
        // Rematch is given only the win panel's rematch button, not the lose panel's.
        rematch.rematchButton = ui.buttonRematchMenang;
        rematch.t = Label("t", ui.panelrematch.transform);
        ui.panelAddFriend = Obj("panelAddFriend", c, false);
        Label("addFriendText", ui.panelAddFriend.transform);
        Btn("ButtonAddFriend", ui.panelAddFriend.transform, ui.ButtonAddFriend);
        Btn("ButtonCancelAddFriend", ui.panelAddFriend.transform, ui.ButtonCancelAddFriend);
        ui.panelLoading = Obj("panelLoading", c, false);
    }

    /// <summary>
    /// Creates 13 sprites named after the suit and index, for example "HEARTS 0" through "HEARTS
    /// 12".
    /// </summary>
    static Sprite[] Faces(string suit)
    {
        var faces = new Sprite[13];
        for (int i = 0; i < 13; i++) faces[i] = new Sprite(suit + " " + i);
        return faces;
    }

    /// <summary>
    /// Builds the card template. Card keeps references to the template's renderer, collider and
    /// highlight renderer.
    /// </summary>
    static void CardPrefab()
    {
        GameObject card = Asset("Card");
        card.tag = "Card";
        SpriteRenderer sprite = Sprite(card);
        Collider2D col = card.AddComponent<Collider2D>();
        col.size = new Vector2(0.45f, 0.6f);
        // The dimming overlay is a child named "highlight" with the "dim" sprite. Commands.Show
        // skips objects of that name and reports a card as dimmed when this renderer is enabled.
        SpriteRenderer highlight = Sprite(Obj("highlight", card.transform), "dim");
        Card script = card.AddComponent<Card>();
        script.spriteRender = sprite;
        script.col = col;
        script.highlight = highlight;
        Resources.prefabs["Card"] = card;
    }
}
