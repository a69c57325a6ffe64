// Stand-in for the menu library, not the real one: the members that src/Main.cs calls, doing a menu's
// real work with the game stand-in's controls and screen. What only sets the look is a plain value.
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using GTA;

namespace NativeUI
{
    public delegate void ItemSelectEvent(UIMenu sender, UIMenuItem selectedItem, int index);

    public delegate void IndexChangedEvent(UIMenu sender, int newIndex);

    public delegate void MenuCloseEvent(UIMenu sender);

    public class MenuPool
    {
        private readonly List<UIMenu> Menus = new List<UIMenu>();

        public void Add(UIMenu menu)
        {
            Menus.Add(menu);
        }

        public bool IsAnyMenuOpen()
        {
            return Menus.Any(menu => menu.Visible);
        }

        public void ProcessMenus()
        {
            foreach (UIMenu menu in Menus.Where(menu => menu.Visible).ToList())
            {
                menu.ProcessControlAndDraw();
            }
        }
    }

    public class UIResRectangle
    {
        public Color Color { get; set; }
    }

    public class UIMenuItem
    {
        private readonly string Text;
        private string RightLabel;
        public string Description { get; set; }

        public UIMenuItem(string text)
        {
            Text = text;
        }

        public void SetRightLabel(string text)
        {
            RightLabel = text;
        }

        internal string Line => Text + "  " + RightLabel;
    }

    public class UIMenu
    {
        private readonly List<UIMenuItem> MenuItems = new List<UIMenuItem>();
        private readonly string Title;
        private readonly string Subtitle;
        /// <summary>
        /// Title, Offset, WidthOffset, Banner, AUDIO_LIBRARY and MouseEdgeEnabled are only stored
        /// in this stub. It draws no title or banner and plays no navigation sounds, whereas
        /// NativeUI draws its menu from these values, moves the camera at the mouse edge and plays
        /// its sounds from AUDIO_LIBRARY.
        /// </summary>
        private readonly Point Offset;
        private int WidthOffset;
        private UIResRectangle Banner;
        private int CurrentSelection;
        public string AUDIO_LIBRARY;
        public bool MouseEdgeEnabled;
        public bool Visible;
        public event ItemSelectEvent OnItemSelect;
        public event IndexChangedEvent OnIndexChange;
        public event MenuCloseEvent OnMenuClose;

        public UIMenu(string title, string subtitle, Point offset)
        {
            Title = title;
            Subtitle = subtitle;
            Offset = offset;
        }

        public void SetMenuWidthOffset(int widthOffset)
        {
            WidthOffset = widthOffset;
        }

        public void SetBannerType(UIResRectangle rectangle)
        {
            Banner = rectangle;
        }

        public void AddItem(UIMenuItem item)
        {
            MenuItems.Add(item);
        }

        public void RefreshIndex()
        {
            CurrentSelection = 0;
        }

        internal void ProcessControlAndDraw()
        {
            if (Game.IsControlJustPressed(2, Control.FrontendUp))
            {
                CurrentSelection = (CurrentSelection + MenuItems.Count - 1) % MenuItems.Count;
                OnIndexChange?.Invoke(this, CurrentSelection);
            }
            else if (Game.IsControlJustPressed(2, Control.FrontendDown))
            {
                CurrentSelection = (CurrentSelection + 1) % MenuItems.Count;
                OnIndexChange?.Invoke(this, CurrentSelection);
            }
            else if (Game.IsControlJustPressed(2, Control.FrontendAccept))
            {
                OnItemSelect?.Invoke(this, MenuItems[CurrentSelection], CurrentSelection);
            }
            else if (Game.IsControlJustPressed(2, Control.FrontendCancel))
            {
                Visible = false;
                OnMenuClose?.Invoke(this);
                return;
            }

            new UIText(Subtitle).Draw();
            for (int i = 0; i < MenuItems.Count; i++)
            {
                new UIText((i == CurrentSelection ? "> " : "  ") + MenuItems[i].Line).Draw();
            }
            new UIText(MenuItems[CurrentSelection].Description).Draw();
        }
    }
}
