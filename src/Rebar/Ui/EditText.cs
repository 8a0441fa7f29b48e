/*
 * Lets a TextBox be edited through the on-screen touch keyboard. ToggleEdit opens the keyboard
 * seeded with the box's current text, or ends an open edit by committing its text. While open,
 * Update polls the keyboard each frame. It trims input past MaxLength, and on Done it writes the
 * text, or DefaultText when empty, into the box and raises TextChanged. The editing flag and
 * keyboard reference are cleared together when an edit ends. Start must run first, because it
 * fetches the TextBox.
 */
using UnityEngine;

namespace Rebar.Ui
{
    public class EditText : MonoBehaviour
    {
        public ScrollController Scroller;

        /// <summary>
        /// Any negative value turns trimming off; 5 cuts "abcdefg" to "abcde".
        /// </summary>
        public int MaxLength = -1;
        public string Placeholder;
        public string DefaultText;
        public TouchScreenKeyboardType KeyboardType = TouchScreenKeyboardType.ASCIICapable;
        
        private TextBox textBox;

        private TouchScreenKeyboard textEntryKeyboard;

        public event TextChangedDelegate TextChanged;

        private bool editing;

        private void Start()
        {
            textBox = GetComponent<TextBox>();
        }

        public void ToggleEdit()
        {
            if (editing)
            {
                // A second toggle ends the open edit, keeping what was typed as Done does.
                textBox.Text = textEntryKeyboard.text.Length == 0 ? DefaultText : textEntryKeyboard.text;
                if (TextChanged != null)
                {
                    TextChanged(textBox.Text);
                }
                editing = false;
                textEntryKeyboard = null;
                return;
            }
            // Only ever set here, so it keeps pointing at this field after its edit ends.
            currentEditText = this;
            textEntryKeyboard = TouchScreenKeyboard.Open(textBox.Text, KeyboardType, false, false, false, false,
                                                         Placeholder);
            editing = true;

            if (Scroller != null) {
                // relY plus the box height is the field's bottom edge. With relY 300 and height
                // 40, a page position below 340 is raised to 340.
                float relY = transform.GetRelativePosition(GetComponentInParent<ScrollableGameObject>().transform).y;
                float bottomRow = relY + textBox.Size.y;
                if (Scroller.CurrentPageY < bottomRow) {
                    Scroller.CurrentPageY = bottomRow;
                }
            }
        }

        private static EditText currentEditText;

        /// <summary>The field whose edit was opened last.</summary>
        public static EditText CurrentEditText
        {
            get
            {
                return currentEditText;
            }
        }

        public void Update()
        {
            if (textEntryKeyboard != null)
            {
                string text = textEntryKeyboard.text;
                // A cancelled edit skips this commit, so the box keeps its old text.
                if (!textEntryKeyboard.wasCanceled && textEntryKeyboard.done)
                {
                    if (text.Length == 0)
                    {
                        text = DefaultText;
                    }
                    textBox.Text = text;

                    if (TextChanged != null)
                    {
                        TextChanged(text);
                    }
                }
                else
                    if (MaxLength >= 0 && textEntryKeyboard.done == false && text.Length > MaxLength)
                {
                    // The cut text is written back into the keyboard, so the user sees the capped
                    // input.
                    textEntryKeyboard.text = text.Substring(0, MaxLength);
                }

                // Clearing the reference stops the polling above until the next ToggleEdit.
                if (textEntryKeyboard.wasCanceled || textEntryKeyboard.done)
                {
                    editing = false;
                    textEntryKeyboard = null;
                }
            }
        }

        public bool IsEditing()
        {
            return editing;
        }

        public delegate void TextChangedDelegate(string text);
    }
}
