using System.Collections;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Shows the player's health and, once the run ends, the game-over panel.
/// </summary>
public class ScoreManager : MonoBehaviour
{
    #region Variables

    public Slider playerHealthSlider;
    public GameObject gameOverPanel;

    #endregion


    #region Methods

    /// <summary>
    /// Started by name when the run ends; waits a moment, then shows the game-over panel.
    /// </summary>
    private IEnumerator Finished()
    {
        yield return new WaitForSeconds(1f);
        gameOverPanel.SetActive(true);
    }

    #endregion
}
