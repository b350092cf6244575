/*
 * Adds synced-match callbacks to the match delegate: completion, incoming byte data, and
 * connection loss, reconnection and leaving, for the current player and for opponents by player
 * id.
 */
using UnityEngine;
using UnityEngine.UI;

public interface SkillzSyncDelegate : SkillzMatchDelegate
{
    void OnMatchCompleted();
    void OnDidReceiveData(byte[] value);

    void OnCurrentPlayerHasLostConnection();
    void OnCurrentPlayerHasReconnected();
    void OnCurrentPlayerHasLeftMatch();

    void OnOpponentHasLostConnection(ulong playerId);
    void OnOpponentHasReconnected(ulong playerId);
    void OnOpponentHasLeftMatch(ulong playerId);
}
