/*
 * Shows whose turn it is and how many action points remain, driven by signals.
 * SessionInitializedSignal stores the session and draws its pips, and StartTurnSignal relabels the
 * team and redraws the pips full. ConsumeTurnActionSignal shows one fewer than the session's
 * current action count. The session must arrive first, since pip drawing reads it.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;

namespace ChessBlitz
{
    public class TurnIndicator : MonoBehaviour
    {
        public TMP_Text TurnValueLabel;
        public Color ComputerColor;
        public Color PlayerColor;
        public Image[] ActionPointPips;
        private ChessTeamEnum currentTeam;
        private ChessBlitzGameSession session;

        /// <summary>
        /// Binds the listener methods below, then makes every pip transparent so none shows before
        /// a session arrives.
        /// </summary>
        private void Awake()
        {
            GlobalContext.BindSignals(this);

            for(int i = 0; i < ActionPointPips.Length; i++){
                ActionPointPips[i].color = Color.clear;
            }
        }

        [SimpleSignals.ListenTo(typeof(SessionInitializedSignal))]
        public void OnSessionInitializedSignal(ChessBlitzGameSession session)
        {
            this.session = session;
            currentTeam = session.currentTurnTeam;
            SetActionPoints(session.currentTurnNumActions);
        }

        [SimpleSignals.ListenTo(typeof(StartTurnSignal))]
        public void OnStartTurnSignal(ChessTeamEnum currentTeam)
        {
            // The team is set before the pips are drawn, so the pips pick up the new team's color.
            SetCurrentTeam(currentTeam);

            if(session != null){
                SetActionPoints(session.actionPointCount);
            }
        }

        [SimpleSignals.ListenTo(typeof(ConsumeTurnActionSignal))]
        public void OnConsumeTurnActionsSignal(int numActionsToConsume)
        {
            // Draws session.currentTurnNumActions minus one, whatever count the signal carries.
            // session must already be set.
            SetActionPoints(session.currentTurnNumActions - 1);
        }

        /// <summary>
        /// Example with five pips, actionPointCount 3 and 2 remaining: pips 0 and 1 take the team
        /// color, pip 2 stays active but fully transparent, and pips 3 and 4 are hidden. If there
        /// is only one pip, every pip is hidden. If actionPointCount is at most 1, the method
        /// returns and the pips keep their previous look.
        /// </summary>
        public void SetActionPoints(int numActionPointsRemaining){

            // Dont bother updating if we're only 1 action count
            if (session.actionPointCount <= 1)
            {
                return;
            }

            for (int i = 0; i < ActionPointPips.Length; i++)
            {
                var actionPip = ActionPointPips[i];

                if (i < session.actionPointCount && ActionPointPips.Length > 1)
                {
                    actionPip.gameObject.Activate();
                    actionPip.color = (currentTeam == ChessTeamEnum.Computer) ? ComputerColor : PlayerColor;
                    actionPip.color = i < numActionPointsRemaining ? actionPip.color : Colors.alpha(actionPip.color, 0f);
                } else {
                    actionPip.gameObject.Deactivate();
                }
            }
        }

        public void SetCurrentTeam(ChessTeamEnum currentTeam)
        {
            this.currentTeam = currentTeam;
            switch (currentTeam)
            {
                case ChessTeamEnum.Player:
                    TurnValueLabel.text = "PLAYER";
                    TurnValueLabel.color = PlayerColor;
                    break;
                case ChessTeamEnum.Computer:
                    TurnValueLabel.text = "COMPUTER";
                    TurnValueLabel.color = ComputerColor;
                    break;
            }
        }
    }
}
