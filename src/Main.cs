/*
 * Spawns a frozen, invulnerable snack-machine prop in front of the player on a configurable key.
 * When the player stands near it, it opens a NativeUI menu that sells health, armor and a one-star
 * wanted-level reduction for in-game money. The constructor reads settings, builds the menu and
 * hooks Tick and KeyDown. OnKeyDown spawns or deletes the prop and enters shopping mode; OnTick
 * drives the menu, shows the prompt, updates CanUse and restores the player once the menu is
 * closed. IsSpawned, IsUsing and CanUse are shared by both handlers and decide which actions are
 * allowed at any moment.
 */
using System;
using System.Windows.Forms;
using System.Drawing;
using GTA;
using GTA.Math;
using GTA.Native;
using NativeUI;

public class Main : Script
{
    /// <summary>
    /// OnTick calls ProcessMenus on this pool every tick, which is what draws the menu and feeds it
    /// input.
    /// </summary>
    private readonly MenuPool MenuPool = new MenuPool();
    private UIMenu PortableVendingMachineMenu;
    private UIMenuItem VendItem1;
    private UIMenuItem VendItem2;
    private UIMenuItem VendItem3;
    private Prop VendingMachine;
    private Camera ShoppingCam;
    /// <summary>
    /// IsSpawned means VendingMachine holds a live prop. IsUsing means the player is hidden and
    /// frozen behind the shopping camera.
    /// </summary>
    private bool IsSpawned;
    private bool IsUsing;
    private bool CanUse;
    private bool PlaySound;
    /// <summary>
    /// Prices are whole dollars. They are written into the right-hand labels only once, in the
    /// constructor, so changing them at runtime leaves the labels stale.
    /// </summary>
    private int Item1Price = 3;
    private int Item2Price = 10;
    private int Item3Price = 250;
    /// <summary>
    /// Falls back to J when the ini has no Controls/SpawnDelete entry.
    /// </summary>
    private Keys SpawnDeleteKey;
    private ScriptSettings IniSettings;

    public Main()
    {
        IniSettings = ScriptSettings.Load("scripts\\PortableVendingMachine.ini");
        PlaySound = IniSettings.GetValue<bool>("Settings", "PlaySound", false);
        SpawnDeleteKey = IniSettings.GetValue<Keys>("Controls", "SpawnDelete", Keys.J);

        Tick += OnTick;
        KeyDown += OnKeyDown;

        // The empty title plus the fully transparent banner set below leave only the subtitle bar
        // visible.
        PortableVendingMachineMenu = new UIMenu("", "Portable Vending Machine", new Point(0, -107));
        MenuPool.Add(PortableVendingMachineMenu);

        PortableVendingMachineMenu.SetMenuWidthOffset(11);
        PortableVendingMachineMenu.SetBannerType(new UIResRectangle() { Color = Color.FromArgb(0, 0, 0, 0) });
        PortableVendingMachineMenu.AUDIO_LIBRARY = "HUD_LIQUOR_STORE_SOUNDSET";
        PortableVendingMachineMenu.MouseEdgeEnabled = false;

        VendItem1 = new UIMenuItem("eCola");
        VendItem1.SetRightLabel("$" + Item1Price);
        PortableVendingMachineMenu.AddItem(VendItem1);
        VendItem2 = new UIMenuItem("Stormy Condoms");
        VendItem2.SetRightLabel("$" + Item2Price);
        PortableVendingMachineMenu.AddItem(VendItem2);
        VendItem3 = new UIMenuItem("Pardon Letter");
        VendItem3.SetRightLabel("$" + Item3Price);
        PortableVendingMachineMenu.AddItem(VendItem3);

        // BuyEventHandler switches on the item index, so the three AddItem calls above must stay
        // in the order its cases expect: 0 eCola, 1 condoms, 2 pardon.
        PortableVendingMachineMenu.OnItemSelect += BuyEventHandler;
        PortableVendingMachineMenu.OnIndexChange += DescriptionHandler;
        // Resets the highlighted row on close, so the next visit starts on the first item. This
        // matches the first-item description reset when shopping starts.
        PortableVendingMachineMenu.OnMenuClose += (UIMenu sender) =>
        {
            PortableVendingMachineMenu.RefreshIndex();
        };

        PortableVendingMachineMenu.RefreshIndex();
        // Ticks every 10 ms.
        Interval = 10;
    }

    public void BuyEventHandler(UIMenu sender, UIMenuItem item, int index)
    {
        switch (index)
        {
            case 0:
                // Health is capped at 100. For example, at 97 health the drink adds 5 to give 102,
                // the clamp below brings it back to 100, and the full $3 is still charged.
                if (Game.Player.Money >= Item1Price && Game.Player.Character.Health < 100)
                {
                    VendItem1.Description = "Item purchased.";
                    if (PlaySound) PlayDrinkSound();
                    AddHealth(5);
                    if (Game.Player.Character.Health >= 100)
                    {
                        Game.Player.Character.Health = 100;
                    }
                    // Money is taken only after the effect, and only in the branch where the
                    // balance was checked first.
                    Pay(Item1Price);
                    Game.PlaySound("PURCHASE", "HUD_LIQUOR_STORE_SOUNDSET");
                }
                else if (Game.Player.Money >= Item1Price && Game.Player.Character.Health == 100)
                {
                    Game.PlaySound("ERROR", "HUD_LIQUOR_STORE_SOUNDSET");
                    VendItem1.Description = "Health is already full.";
                }
                else if (Game.Player.Money < Item1Price)
                {
                    Game.PlaySound("ERROR", "HUD_LIQUOR_STORE_SOUNDSET");
                    VendItem1.Description = "Sorry - you cannot afford this item.";
                }
                break;
            case 1:
                // Mirrors the health case, using armor with the same cap of 100 and the same
                // post-add clamp.
                if (Game.Player.Money >= Item2Price && Game.Player.Character.Armor < 100)
                {
                    VendItem2.Description = "Item purchased.";
                    if (PlaySound) PlayArmorSound();
                    AddArmor(5);
                    if (Game.Player.Character.Armor >= 100)
                    {
                        Game.Player.Character.Armor = 100;
                    }
                    Pay(Item2Price);
                    Game.PlaySound("PURCHASE", "HUD_LIQUOR_STORE_SOUNDSET");
                }
                else if (Game.Player.Money >= Item2Price && Game.Player.Character.Armor == 100)
                {
                    Game.PlaySound("ERROR", "HUD_LIQUOR_STORE_SOUNDSET");
                    VendItem2.Description = "Armor is already full.";
                }
                else if (Game.Player.Money < Item2Price)
                {
                    Game.PlaySound("ERROR", "HUD_LIQUOR_STORE_SOUNDSET");
                    VendItem2.Description = "Sorry - you cannot afford this item.";
                }
                break;
            case 2:
                // Removes exactly one star per purchase, so 3 stars become 2. Clearing a higher
                // level takes repeated buys.
                if (Game.Player.Money >= Item3Price && Game.Player.WantedLevel >= 1)
                {
                    VendItem3.Description = "Item purchased.";
                    Pay(Item3Price);
                    RemoveWantedLevel(1);
                    Game.PlaySound("PURCHASE", "HUD_LIQUOR_STORE_SOUNDSET");
                }
                else if(Game.Player.Money >= Item3Price && Game.Player.WantedLevel == 0)
                {
                    Game.PlaySound("ERROR", "HUD_LIQUOR_STORE_SOUNDSET");
                    VendItem3.Description = "No wanted level.";
                }
                else if (Game.Player.Money < Item3Price)
                {
                    Game.PlaySound("ERROR", "HUD_LIQUOR_STORE_SOUNDSET");
                    VendItem3.Description = "Sorry - you cannot afford this item.";
                }
                break;
        }
    }

    public void DescriptionHandler(UIMenu sender, int newIndex)
    {
        // Only rewrites descriptions while the menu is showing.
        if (!PortableVendingMachineMenu.Visible)
            return;

        // Moving the highlight replaces any purchase or error message left on that item with its
        // normal blurb.
        switch (newIndex)
        {
            case 0:
                VendItem1.Description = "The deliciously infectious soda.";
                break;
            case 1:
                VendItem2.Description = "Better be safe than sorry.";
                break;
            case 2:
                VendItem3.Description = "Removes an accumlated wanted level.";
                break;
        }
    }

    void OnTick(object sender, EventArgs e)
    {
        MenuPool.ProcessMenus();

        if (IsSpawned)
        {
            // VendingMachine is only read here while IsSpawned is true, so the prop exists.
            float Distance = World.GetDistance(Game.Player.Character.Position, VendingMachine.Position);
            // CanUse is set only while within 2 units and not shopping, and cleared beyond 2 units
            // or when shopping starts, so the shop cannot be opened again while it is open.
            if(Distance <= 2 && !IsUsing)
            {
                DisplayHelpTextThisFrame("Press ~INPUT_CONTEXT~ to shop on Portable Vending Machine.");
                CanUse = true;
            }
            if(Distance > 2)
            {
                CanUse = false;
            }
            // The menu was closed by the player, so this undoes everything OnKeyDown changed when
            // shopping started. Wait pauses this script for 1.5 s before IsUsing is cleared, so no
            // prompt or re-entry happens during that time.
            if(!MenuPool.IsAnyMenuOpen() && IsUsing)
            {
                Game.Player.Character.IsVisible = true;
                Game.Player.Character.IsInvincible = false;
                Game.Player.Character.FreezePosition = false;
                World.DestroyAllCameras();
                World.RenderingCamera = null;
                Wait(1500);
                IsUsing = false;
            }
        }
    }

    void OnKeyDown(object sender, KeyEventArgs e)
    {
        // The same key toggles the prop. The first press spawns it, and the next press deletes it
        // unless the player is shopping.
        if (e.KeyCode == SpawnDeleteKey && !IsSpawned)
        {
            // Places the machine 2 units along the player's facing and 1 unit below the player's
            // position. For a player at (10, 20, 30) facing +Y, it lands at (10, 22, 29).
            VendingMachine = World.CreateProp("prop_vend_snak_01", new Vector3(Game.Player.Character.Position.X, Game.Player.Character.Position.Y, Game.Player.Character.Position.Z - 1) + Game.Player.Character.ForwardVector * 2, false, false);
            VendingMachine.Heading = Game.Player.Character.Heading;
            VendingMachine.FreezePosition = true;
            VendingMachine.IsInvincible = true;
            // All eight proof flags are set, on top of IsInvincible, so the prop cannot be damaged
            // by any source.
            Function.Call(Hash.SET_ENTITY_PROOFS, VendingMachine, true, true, true, true, true, true, true, true);
            IsSpawned = true;
        }
        else if (e.KeyCode == SpawnDeleteKey && IsSpawned && !IsUsing)
        {
            // Visibility is restored before the prop and any cameras are removed. The flags are
            // cleared so OnTick stops tracking the deleted prop.
            Game.Player.Character.IsVisible = true;
            VendingMachine.Delete();
            World.DestroyAllCameras();
            World.RenderingCamera = null;
            IsSpawned = false;
            IsUsing = false;
            CanUse = false;
        }
        // The Talk control is only tested inside KeyDown, so it is seen when a keyboard key fires
        // this event. CanUse additionally requires the player to be within 2 units and not already
        // shopping.
        if (Game.IsControlJustPressed(2, GTA.Control.Talk) && CanUse)
        {
            Game.Player.Character.IsVisible = false;
            Game.Player.Character.IsInvincible = true;
            Game.Player.Character.FreezePosition = true;
            // Puts the camera 1.6 units opposite the machine's forward vector. Because the machine
            // took the player's heading when it spawned, that is the side the player faced it
            // from.
            ShoppingCam = World.CreateCamera(VendingMachine.Position + VendingMachine.ForwardVector * -1.6f, new Vector3(0, 0, 0), 60);
            ShoppingCam.PointAt(VendingMachine);
            World.RenderingCamera = ShoppingCam;
            // The menu opens on the first item, so its normal description is restored in case a
            // purchase message was left there.
            VendItem1.Description = "The deliciously infectious soda.";
            PortableVendingMachineMenu.Visible = true;
            IsUsing = true;
            CanUse = false;
        }
    }

    private void DisplayHelpTextThisFrame(string text)
    {
        // The standard three-native sequence for showing a literal string as help text. It has to
        // be called every frame to stay on screen, which is why OnTick calls it each tick while
        // the player is in range.
        Function.Call(Hash._SET_TEXT_COMPONENT_FORMAT, "STRING");
        Function.Call(Hash._ADD_TEXT_COMPONENT_STRING, text);
        Function.Call(Hash._DISPLAY_HELP_TEXT_FROM_STRING_LABEL, 0, 0, 1, -1);
    }

    private void AddHealth(int health)
    {
        // Does not clamp; the caller caps the result at 100.
        Game.Player.Character.Health += health;
    }

    private void AddArmor(int armor)
    {
        Game.Player.Character.Armor += armor;
    }

    private void Pay(int price)
    {
        // Subtracts with no balance check; callers compare Money against the price first.
        Game.Player.Money -= price;
    }

    private void RemoveWantedLevel(int stars)
    {
        // Does not check for a negative result; the only caller requires at least one star.
        Game.Player.WantedLevel -= stars;
    }

    private void PlayArmorSound()
    {
        // Next(0, 3) yields 0, 1 or 2, choosing one of the three armor clips. A new Random is
        // created on each call.
        Random random = new Random();
        switch (random.Next(0, 3))
        {
            case 0:
                new System.Media.SoundPlayer(PortableVendingMachine.Resources.armor1).Play();
                break;
            case 1:
                new System.Media.SoundPlayer(PortableVendingMachine.Resources.armor2).Play();
                break;
            case 2:
                new System.Media.SoundPlayer(PortableVendingMachine.Resources.armor3).Play();
                break;
        }
    }

    private void PlayDrinkSound()
    {
        Random random = new Random();
        // Next(0, 8) yields 0 through 7, one value for each of the eight drink clips.
        switch(random.Next(0, 8))
        {
            case 0:
                new System.Media.SoundPlayer(PortableVendingMachine.Resources.drink1).Play();
                break;
            case 1:
                new System.Media.SoundPlayer(PortableVendingMachine.Resources.drink2).Play();
                break;
            case 2:
                new System.Media.SoundPlayer(PortableVendingMachine.Resources.drink3).Play();
                break;
            case 3:
                new System.Media.SoundPlayer(PortableVendingMachine.Resources.drink4).Play();
                break;
            case 4:
                new System.Media.SoundPlayer(PortableVendingMachine.Resources.drink5).Play();
                break;
            case 5:
                new System.Media.SoundPlayer(PortableVendingMachine.Resources.drink6).Play();
                break;
            case 6:
                new System.Media.SoundPlayer(PortableVendingMachine.Resources.drink7).Play();
                break;
            case 7:
                new System.Media.SoundPlayer(PortableVendingMachine.Resources.drink8).Play();
                break;
        }
    }
}
