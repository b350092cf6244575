/*
 * Extends the shared GameSession with chess-blitz state: whose turn it is, action counts, move
 * totals and score bonuses. resetScore clears the bonuses and counters, ScoreTimeBonus adds time
 * left into score, and getMoveTier buckets totalMoves. The signals declared at the end announce
 * session start, turn start and end, and spent actions.
 */
using ChessBlitz;
using ChessPieceSignals;
using UnityEngine.SceneManagement;

namespace ChessBlitz
{
    public class ChessBlitzGameSession : GameSession
    {
        /// <summary>
        /// Typed view of the shared active session: it returns null when that session is not a
        /// ChessBlitzGameSession, and the setter writes straight through to GameSession.ActiveGame.
        /// </summary>
        public new static ChessBlitzGameSession ActiveGame{ 
            get
            {
                var activeGame = GameSession.ActiveGame;
                return (activeGame is ChessBlitzGameSession) ? (ChessBlitzGameSession)activeGame : null;
            }
            set
            {
                GameSession.ActiveGame = value;
            }
        }

        // Score Multipliers
        float scorePtsPerSecondRemaining = 15.0f;

        // Thresholds for total moves and related score bumps
        public int[] kingMovesBonus = new int[] { 800, 500, 300, 200, 100, -50, -100 };
        public int[] moveTiers = new int[] { 40, 45, 50, 55, 60 };
        public float[] moveTierScores = new float[] { 5000, 4000, 3000, 1000, 50 };

        // Bonuses
        public float timeBonus = 0;
        public ChessTeamEnum currentTurnTeam = ChessTeamEnum.Player;
        public int currentTurnNumActions = 0;
        public int actionPointCount = 0;
        public float movesBonus = 0;
        public int totalMoves = 0;
        public float movesSinceLastKingMove = 0;

        /// <summary>
        /// Counts the tiers that totalMoves has passed. With 47 moves, 47 is above 40 and 45 but
        /// not above 50, so the result is 2. Up to 40 moves gives 0, and more than 60 gives 5.
        /// </summary>
        public int getMoveTier(){
            int moveTier = 0;
            for (int i = 0, n = moveTiers.Length; i < n; i++)
            {
                if (totalMoves <= moveTiers[i]){
                    break;
                }
                moveTier = i + 1;
            }
            return moveTier;
        }

        /// <summary>
        /// Runs after the base reset. Turn team and action counts are left unchanged.
        /// </summary>
        public override void resetScore()
        {
            base.resetScore();

            timeBonus = 0;

            // Reset Status Bonuses to 0
            movesBonus = 0;
            totalMoves = 0;
            movesSinceLastKingMove = 0;  
        }

        // PARTIAL SCORING
        public void ScoreTimeBonus(float timeRemaining)
        {
            // timeBonus is overwritten, but score is added to, so each call adds again. With 10
            // seconds left, 150 points are added.
            timeBonus = timeRemaining * scorePtsPerSecondRemaining;
            this.score += timeBonus;
        }
    }

    public class SessionInitializedSignal : SimpleSignals.Signal<ChessBlitzGameSession>
    {
    }

    public class StartTurnSignal : SimpleSignals.Signal<ChessTeamEnum>
    {
    }

    public class EndTurnSignal : SimpleSignals.Signal
    {
    }

    public class ConsumeTurnActionSignal : SimpleSignals.Signal<int>
    {
    }
}
