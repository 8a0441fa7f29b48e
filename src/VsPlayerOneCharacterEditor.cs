/*
 * A character editor for versus player one. It reads and writes that player's name, number, skin
 * color and team in the save game's preferences, and at Start it decides whether the player wears
 * away uniforms.
 */
using Rebar.Ui;
using Rebar.Util;
using UnityEngine;

public class VsPlayerOneCharacterEditor : CharacterEditor
{
    protected override string GetInitialName()
    {
        return this.SaveGame.PreferencesData.VersusPlayer1Name;
    }

    protected override void SaveName(string value)
    {
        this.SaveGame.PreferencesData.VersusPlayer1Name = value;
    }

    protected override string GetInitialNumber()
    {
        return this.SaveGame.PreferencesData.VersusPlayer1Number;
    }

    protected override void SaveNumber(string value)
    {
        this.SaveGame.PreferencesData.VersusPlayer1Number = value;
    }

    protected override int GetInitialSkinColorIndex()
    {
        return this.SaveGame.PreferencesData.VersusPlayer1SkinColor;
    }

    protected override void SaveSkinColorIndex(int value)
    {
        this.SaveGame.PreferencesData.VersusPlayer1SkinColor = value;
    }

    protected override int GetInitialTeamIdentifier()
    {
        int value = this.SaveGame.PreferencesData.VersusPlayer1TeamIdentifier;
        // A negative stored team, such as -1, becomes Team.DefaultTeam.Identifier.
        if (value < 0)
        {
            value = Team.DefaultTeam.Identifier;
        }
        return value;
    }

    protected override void SaveTeamIdentifier(int value)
    {
        this.SaveGame.PreferencesData.VersusPlayer1TeamIdentifier = value;
    }

    protected override void Start()
    {
        base.Start();
        // Away is set immediately when away uniforms are not remote. When they are remote but not
        // yet downloaded, Away is left unchanged.
        if (SceneClassificationInfo.IsRemote(SceneClassificationInfo.Classifications.AwayUniforms))
        {
            if (RemoteResourceDownloader.Instance.AreResourcesDownloaded(SceneClassificationInfo.Classifications.AwayUniforms))
            {
                // Load them right now, since they're already downloaded.
                IQueueableMessage downloadMessage = RemoteResourceDownloader.Instance.LoadResources(SceneClassificationInfo.Classifications.AwayUniforms);
                // A returned message goes to the front of the system queue, and Away is set only
                // when that message is dismissed; with no message, Away is set at once.
                if (downloadMessage != null)
                {
                    MessageQueue.SystemMessages.InsertMessage(0, downloadMessage, delegate(MessageQueue.MessageResult downloadResult)
                    {
                        if (downloadResult.Result == Dialog.Result.Dismissed)
                        {
                            this.PlayerController.Away = true;
                        }
                    });
                }
                else
                {
                    PlayerController.Away = true;
                }
            }
        }
        else
        {
            this.PlayerController.Away = true;
        }
    }
}
