/*
 * Pages through tutorial screens. It lights the matching step indicator and swaps the Next button
 * for Done on the last screen. Setting Step outside the range of screens dismisses the dialog, so
 * Next on the last screen closes it.
 */
using UnityEngine;
using UnityEngine.UI;

public class TournamentTutorialDialog : DialogNew
{
    private int step;
    public Image[] ScreenLights;
    public UnityEngine.GameObject[] Screens;
    public Sprite InactiveStepImage;
    public Sprite ActiveStepImage;
    public Button NextButton;
    public Button DoneButton;

    private int Step
    {
        get
        {
            return this.step;
        }
        set
        {
            // Assigning the current step does nothing at all: no sound and no refresh. Since step
            // starts at 0, SetStep(0) on a new dialog leaves the screens untouched.
            if (value != this.step)
            {
                // For example, with 3 screens, Next from step 2 sets 3. That dismisses the dialog
                // with the back sound, and step stays 2.
                if ((value < 0) || (value >= this.Screens.Length))
                {
                    base.Dismiss();
                    ButtonSound.PlayButtonSound(ButtonSoundClassification.Back);
                }
                else
                {
                    ButtonSound.PlayButtonSound(ButtonSoundClassification.Standard);
                    this.step = value;
                    for (int i = 0; i < this.Screens.Length; i++)
                    {
                        this.Screens[i].SetActive(i == value);
                    }
                    for (int j = 0; j < this.ScreenLights.Length; j++)
                    {
                        this.ScreenLights[j].sprite = (j == value) ? this.ActiveStepImage : this.InactiveStepImage;
                    }
                    // With 3 screens, step 2 is the last, so Done shows and Next hides.
                    bool isLastScreen = value == (this.Screens.Length - 1);
                    this.NextButton.gameObject.SetActive(!isLastScreen);
                    this.DoneButton.gameObject.SetActive(isLastScreen);
                }
            }
        }
    }

    public void Next()
    {
        this.Step++;
    }

    public void SetStep(int i)
    {
        this.Step = i;
    }
}
