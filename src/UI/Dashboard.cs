/*
 * Drives a HUD of fuel, speed and health bars plus a refuel notice. _Ready caches the child
 * controls, so each setter must be called after the node enters the tree. The fuel and speed
 * setters also recolor their bar by sampling an exported gradient at the bar's fill fraction.
 */
using Godot;

public partial class Dashboard : Control
{
	private ProgressBar fuelbar;
	private ProgressBar speedMeter;
	private ProgressBar healthBar;
	[Export]
	private Gradient fuelbarFillColor;
	[Export]
	private Gradient speedMeterFillColor;
	private Label refuelComingLabel;

	public override void _Ready()
	{
		this.fuelbar = this.GetNode<ProgressBar>("VBoxContainer/GridContainer/FuelBar");
		this.speedMeter = this.GetNode<ProgressBar>("VBoxContainer/GridContainer/SpeedBar");
		this.healthBar = GetNode<ProgressBar>("VBoxContainer/GridContainer/HealthBar");
		this.refuelComingLabel = this.GetNode<Label>("VBoxContainer/PanelContainer/RefuelComingLabel");
	}

	/// <summary>
	/// Godot clamps Value to MaxValue, so call this before SetCurrentFuel. Otherwise a value above
	/// the old maximum is cut down.
	/// </summary>
	public void SetMaxFuel(float maxValue)
	{
		this.fuelbar.MaxValue = maxValue;
	}

	public void SetCurrentFuel(float newValue)
	{
		this.fuelbar.Value = newValue;
		var fillStyle = (StyleBoxFlat)fuelbar.Get("theme_override_styles/fill");
		// The fraction is Value over MaxValue. For example, 30 of 120 samples the gradient at
		// 0.25.
		fillStyle.BgColor = this.fuelbarFillColor.Sample((float)(fuelbar.Value / fuelbar.MaxValue));
	}

	public void SetMaxHealth(float maxValue)
	{
		this.healthBar.MaxValue = maxValue;
	}

	public void SetCurrentHealth(float newValue)
	{
		this.healthBar.Value = newValue;
	}

	public void SetMaxSpeed(float maxValue)
	{
		this.speedMeter.MaxValue = maxValue;
	}

	public void SetCurrentSpeed(float newValue)
	{
		this.speedMeter.Value = newValue;
		var fillStyle = (StyleBoxFlat)speedMeter.Get("theme_override_styles/fill");
		fillStyle.BgColor = this.speedMeterFillColor.Sample((float)(speedMeter.Value / speedMeter.MaxValue));
	}

	public void ShowRefuelInfo()
	{
		this.refuelComingLabel?.Show();
	}

	public void HideRefuelInfo()
	{
		this.refuelComingLabel?.Hide();
	}
}
