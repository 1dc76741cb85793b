using Assets.Race_Hub_Scripts.Services.SimData;

/// <summary>
/// A game's 360 Hz wheelbase option: state is whether the wheelbase can run at 360 Hz and
/// activeState whether it runs at that rate.
/// </summary>
public class ThreeSixtyHzState
{
    public Sim_ID id;
    public bool state;
    public bool activeState;
}
