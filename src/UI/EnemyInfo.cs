/*
 * Shows health bars for two enemies. The first bar is cached in _Ready and starts at 100.
 */
using Godot;

public partial class EnemyInfo : Control
{
	ProgressBar progressBar;
	public override void _Ready()
	{
		progressBar = GetNode<ProgressBar>("PanelContainer/MarginContainer/VBoxContainer/HBoxContainer/ProgressBar");
		progressBar.Value = 100;
	}

	public void SetStartHealth(string name, double startHealth)
	{
		progressBar.Value = startHealth;
	}
	public void OnHit(string name, double NewHealth)
	{
		// Only the exact name "Enemy1" updates the first bar, and any other name updates the
		// second.
		if(name == "Enemy1")
		progressBar.Value = NewHealth;
		else
		GetNode<ProgressBar>("PanelContainer/MarginContainer/VBoxContainer/HBoxContainer2/ProgressBar2").Value = NewHealth;
	}
}
