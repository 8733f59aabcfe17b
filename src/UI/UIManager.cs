/*
 * Looks up the HUD's child controls once in _Ready and then forwards gameplay values to them, so
 * callers only talk to this node. Fuel, speed and health go to the dashboard, and cooldowns go to
 * the buttons. Enemies registered through AddEnemy send their hits to the enemy panel and their
 * deaths to OnEnemyDied. _Ready must run before any other method, because every field is assigned
 * there.
 */
using Godot;

public partial class UIManager : Control
{

    private EnemyInfo enemyInfo;
    private SpeedRunClock speedRunClock;
    private ScoreTable scoreTable;
    private Dashboard dashboard;
    private Buttons Buttons;
    /// <summary>
    /// Set on the first enemy death, so any later death calls GameFinished.
    /// </summary>
    private bool enemyDied = false;
    

    public override void _Ready()
    {
        // Each lookup needs a child node with exactly this name and type.
        enemyInfo = GetNode<EnemyInfo>("EnemyInfo");
        speedRunClock = GetNode<SpeedRunClock>("SpeedRunClock");
        dashboard = GetNode<Dashboard>("Dashboard");
        Buttons = GetNode<Buttons>("Buttons");
        scoreTable = GetNode<ScoreTable>("ScoreTable");
    }

    public void AddEnemy(Enemy enemy){
        enemyInfo.SetStartHealth(enemy.Name, enemy.GetHealth());
        // These subscriptions are not removed here, so registering the same enemy twice doubles
        // its handlers.
        enemy.EnemyHit += enemyInfo.OnHit;
        enemy.EnemyDied += OnEnemyDied;
    }
    
    public void OnEnemyDied(string name){
        // Any enemy not named "Enemy1" reports a zero-value hit under the fixed label.
        if(name != "Enemy1"){
            enemyInfo.OnHit("MysteeriVihu", 0);
        }
        // The flag is tested before it is set, so the first death never finishes the game. The
        // second death and every one after it call GameFinished.
        if (enemyDied){
            speedRunClock.GameFinished();
        }
        enemyDied = true;
    }

    public void HideSinglePlayersComponents(){
        enemyInfo.Hide();
        speedRunClock.Hide();
    }

    public void HideMultiplayerComponents(){
        scoreTable.Hide();
        Buttons.HideMineUI();
    }

    public void SetFuelValues(float current, float maxValue){
        dashboard.SetMaxFuel(maxValue);
        dashboard.SetCurrentFuel(current);
    }

    public void SetSpeedValues(float speed, float maxValue){
        dashboard.SetMaxSpeed(maxValue);
        dashboard.SetCurrentSpeed(speed);
    }

    public void SetHealthValues(float health, float maxValue){
        dashboard.SetMaxHealth(maxValue);
        dashboard.SetCurrentHealth(health);
    }

    public void SetCurrentMineCd(float newValue){
        Buttons.SetCurrentMineCd(newValue);
    }

    public void SetCurrentShootCd(float newValue){
        Buttons.SetCurrentShootCd(newValue);
    }

    public void SetMaxShootCd(float maxValue){
        Buttons.SetMaxShootCd(maxValue);
    }

    public void SetMaxMineCd(float maxValue){
        Buttons.SetMaxMineCd(maxValue);
    }

    public void ShowRefuelInfo(){
        dashboard.ShowRefuelInfo();
    }

    public void HideRefuelInfo(){
        dashboard.HideRefuelInfo();
    }

}
