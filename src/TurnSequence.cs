/*
 * Turn phase tracker. SetSide chooses which side-specific start images show, or hides the whole
 * tracker. SetPhase paints every phase image white and then paints the current phase green, so at
 * most one image stays highlighted.
 */
using UnityEngine;
using UnityEngine.UI;

public class TurnSequence : MonoBehaviour
{
    /// <summary>
    /// None matches no case in SetPhase, so it leaves every image white.
    /// </summary>
    public enum PhaseType
    {
        None,
        PreTurn,
        RunnerTurnStart,
        CorpTurnStart,
        Draw,
        PreClick,
        Click,
        PostClick,
        Discard,
        PostDiscard,
        End
    }
    /// <summary>
    /// Every image is recoloured by SetPhase, so all of them must be assigned.
    /// </summary>
    public Image PreTurnImage;
    public Image RunnerTurnStartImage;
    public Image CorpTurnStartImage;
    public Image DrawImage;
    public Image PreClickImage;
    public Image ClickImage;
    public Image PostClickImage;
    public Image DiscardImage;
    public Image PostDiscardImage;
    public Image EndImage;

    /// <summary>
    /// Corporation shows the corp start and draw steps and hides the runner start; Runner does the
    /// reverse; any other value hides the whole tracker. The remaining phase images are left as
    /// they are.
    /// </summary>
    public void SetSide(PlayerSide activePlayer)
    {
        if (activePlayer == PlayerSide.Corporation)
        {
            gameObject.SetActive(true);
            RunnerTurnStartImage.gameObject.SetActive(false);
            
            CorpTurnStartImage.gameObject.SetActive(true);
            DrawImage.gameObject.SetActive(true);
        }
        else if (activePlayer == PlayerSide.Runner)
        {
            gameObject.SetActive(true);
            RunnerTurnStartImage.gameObject.SetActive(true);
            
            CorpTurnStartImage.gameObject.SetActive(false);
            DrawImage.gameObject.SetActive(false);
        }
        else
        {
            gameObject.SetActive(false);
        }
    }
    public void SetPhase(PhaseType type)
    {
        // Resetting all ten first clears the previous phase's highlight, whichever phase it was.
        PreTurnImage.color = Color.white;
        RunnerTurnStartImage.color = Color.white;
        CorpTurnStartImage.color = Color.white;
        DrawImage.color = Color.white;
        PreClickImage.color = Color.white;
        ClickImage.color = Color.white;
        PostClickImage.color = Color.white;
        DiscardImage.color = Color.white;
        PostDiscardImage.color = Color.white;
        EndImage.color = Color.white;

        switch (type)
        {
            case PhaseType.PreTurn:
                PreTurnImage.color = Color.green;
                break;
            
            case PhaseType.RunnerTurnStart:
                RunnerTurnStartImage.color = Color.green;
                break;
            
            case PhaseType.CorpTurnStart:
                CorpTurnStartImage.color = Color.green;
                break;
            
            case PhaseType.Draw:
                DrawImage.color = Color.green;
                break;
            
            case PhaseType.PreClick:
                PreClickImage.color = Color.green;
                break;
            
            case PhaseType.Click:
                ClickImage.color = Color.green;
                break;
            
            case PhaseType.PostClick:
                PostClickImage.color = Color.green;
                break;
            
            case PhaseType.Discard:
                DiscardImage.color = Color.green;
                break;
            
            case PhaseType.PostDiscard:
                PostDiscardImage.color = Color.green;
                break;
            case PhaseType.End:
                EndImage.color = Color.green;
                break;
        }
    }
}
