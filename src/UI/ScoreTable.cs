/*
 * Rewrites a score label each frame, one "name - score" line per live player from the GameManager
 * node at the scene root, which _Ready must look up first.
 */
using Godot;

public partial class ScoreTable : Control
{
    private GameManager gameManager;
    private Label playerScoresLabel;

    public override void _Ready()
    {
        playerScoresLabel = GetNode<Label>("MarginContainer/PanelContainer/PlayerScores");
        gameManager = GetTree().Root.GetNode < GameManager>("GameManager");
    }

    public override void _Process(double delta)
    {
        playerScoresLabel.Text = "";
        foreach (var player in gameManager.players)
        {
            // Players queued for deletion drop off at once.
            if(player == null || player.IsQueuedForDeletion()){
                continue;
            }
            playerScoresLabel.Text += player.GetPlayerName() + " - " + player.GetPlayerScore() + "\n";
        }
    }

}
