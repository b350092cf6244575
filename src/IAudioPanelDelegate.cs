/*
 * Notifies a delegate when the audio panel is shown or hidden.
 */
using UnityEngine;

public interface IAudioPanelDelegate
{
    void audioPanelShown();
    void audioPanelHidden();
}
