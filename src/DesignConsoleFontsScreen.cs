/*
 * Lists each distinct font used by TextMesh objects in the loaded scene as a button. Each button
 * pushes a nested screen that shows that font's characters grouped by glyph size. The nested
 * screen listens to Font.textureRebuilt only while it is on the display. A rebuild of its own font
 * sets a flag, and the next OnGUI regroups the characters.
 */
using System;
using System.Collections.Generic;
using Rebar.Util;
using UnityEngine;

public class DesignConsoleFontsScreen : DesignConsoleScreen
{
    public DesignConsoleFontsScreen()
    {
        // The scan runs once, when this screen is constructed. Fonts on TextMesh objects created
        // later get no button until a new instance is built.
        TextMesh[] textMeshes = (TextMesh[]) UnityEngine.Object.FindObjectsOfType(typeof(TextMesh));
        // The set merges fonts shared by several meshes, so each font gets one button.
        HashSet<Font> fonts = new HashSet<Font>();
        foreach (TextMesh tm in textMeshes)
        {
            fonts.Add(tm.font);
        }

        foreach (Font font in fonts)
        {
            // The font is passed as the button's context object and comes back through
            // args.Context in GotoFontScreen.
            this.AddButton("Font: " + font.name, this.GotoFontScreen, font);
        }
    }

    public void GotoFontScreen(DesignConsoleButtonControl.ButtonClickParameters args)
    {
        args.Displayer.PushScreen(new DesignConsoleFontScreen((Font)args.Context));
    }

    private class DesignConsoleFontScreen :DesignConsoleScreen
    {
        /// <summary>
        /// Guards the static event subscription so repeated push, show or appear callbacks add the
        /// handler only once, and pop, hide or disappear callbacks remove it only once.
        /// </summary>
        private bool handlerInstalled;
        private Font myFont;
        private bool needRebuild;
        private Dictionary<int, string> sizeToStringMap;
        private int[] sortedKeys;

        public DesignConsoleFontScreen(Font font)
        {
            myFont = font;
            needRebuild = true;
        }

        private void FontRebuilt(Font font)
        {
            // Font.textureRebuilt fires for any font, so only a rebuild of the font this screen
            // shows marks it dirty.
            if (font == myFont)
            {
                needRebuild = true;
            }
        }

        public override void OnPop()
        {
            this.RemoveFontTextureRebuildHandler();
        }

        public override void OnDisappear()
        {
            this.RemoveFontTextureRebuildHandler();
        }

        public override void OnHide()
        {
            this.RemoveFontTextureRebuildHandler();
        }

        public override void OnAppear()
        {
            this.AddFontTextureRebuildHandler();
        }

        public override void OnShow()
        {
            this.AddFontTextureRebuildHandler();
        }

        public override void OnPush()
        {
            this.AddFontTextureRebuildHandler();
        }

        private void AddFontTextureRebuildHandler()
        {
            if (!this.handlerInstalled)
            {
                Font.textureRebuilt += FontRebuilt;
                this.handlerInstalled = true;
            }
        }

        private void RemoveFontTextureRebuildHandler()
        {
            if (this.handlerInstalled)
            {
                Font.textureRebuilt -= FontRebuilt;
                this.handlerInstalled = false;
            }
        }

        public override void OnGUI(DesignConsoleDisplayer displayer)
        {
            if (this.needRebuild)
            {
                CharacterInfo[] charInfos = this.myFont.characterInfo;
                this.sizeToStringMap = new Dictionary<int, string>();

                // Builds one string of characters per glyph size, with string.Empty as the
                // starting text. For example, glyphs 'a' and 'b' at size 16 and 'c' at size 24
                // give {16: "ab", 24: "c"}. The sorted keys become [16, 24], so sizes are listed
                // in ascending order.
                foreach (CharacterInfo info in charInfos)
                {
                    char c = (char)info.index;
                    string temp = DictionaryExtensions.Get(this.sizeToStringMap, info.size, string.Empty);
                    this.sizeToStringMap[info.size] = temp + c;
                }

                this.sortedKeys = new int[this.sizeToStringMap.Count];
                this.sizeToStringMap.Keys.CopyTo(this.sortedKeys, 0);
                Array.Sort(this.sortedKeys);
            }

            foreach (int size in this.sortedKeys)
            {
                DesignConsoleTextControl.DisplayOnce("<b>size " + size + ":</b> " + this.sizeToStringMap[size]);
            }
        }
    }
}
