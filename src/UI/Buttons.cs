/*
 * Drives the shoot and mine cooldown bars. Each frame, _Process advances both counters by the
 * frame time, caps them at their maximums and writes them to the bars. SetCurrentShootCd and
 * SetCurrentMineCd show a value at once and raise a flag, and the next _Process restarts that
 * counter from zero.
 */
using Godot;

public partial class Buttons : Control
{
	ProgressBar ShootBar;
	ProgressBar MineBar;
	/// <summary>
	/// Counters start at their maximum, so both bars begin full.
	/// </summary>
	private float currentShootCd = 3;
	private float currentMineCd = 3;
	private float maxShootCd = 3;
	private float maxMineCd = 3;
	private bool resetShoot = false;
	private bool resetMine = false;

	public override void _Ready()
	{
		ShootBar = GetNode<ProgressBar>("GridContainer/ShootBar");
		MineBar = GetNode<ProgressBar>("GridContainer/MineBar");
	}

    public override void _Process(double delta)
    {
		// The reset waits for the next frame, so a value passed to a Set*Cd method shows only
		// until this overwrites it.
		if (resetShoot)
		{
			currentShootCd = 0;
			resetShoot = false;
		}
        if (resetMine)
        {
            currentMineCd = 0;
            resetMine = false;
        }

        currentShootCd += (float)delta;
		currentMineCd += (float)delta;
		// Caps the counter, e.g. max 3 and 2.99 plus 0.02 gives 3.
		if (currentShootCd >= maxShootCd)
		{
			currentShootCd = maxShootCd;
		}
		if (currentMineCd >= maxMineCd)
		{
			currentMineCd = maxMineCd;
		}
		ShootBar.Value = currentShootCd;
		MineBar.Value = currentMineCd;
    }

    public void HideMineUI()
	{
		MineBar.Hide();
		GetNode<Label>("GridContainer/MineLabel").Hide();
	}

	public void SetCurrentMineCd(float newValue)
	{
		MineBar.Value = newValue;
		resetMine = true;
	}

    public void SetCurrentShootCd(float newValue)
    {
        ShootBar.Value = newValue;
        resetShoot = true;
    }

	public void SetMaxShootCd(float maxValue)
	{
		// The bar scale and the cap in _Process are updated together.
		ShootBar.MaxValue = maxValue;
		maxShootCd = maxValue;
	}

    public void SetMaxMineCd(float maxValue)
    {
        MineBar.MaxValue = maxValue;
        maxMineCd = maxValue;
    }
}
