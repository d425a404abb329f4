/*
 * At the start of each fight, puts a timed silent status lasting model.duration on every unit of
 * this team and of the enemy team, and fades the sound into lowpass. Lowpass is lifted one transit
 * time before the silence ends, or at fight end if that delayed call is still pending. The fight
 * subscriptions are removed when the model is disposed.
 */
using MEC;
using Newtonsoft.Json.Linq;

public class C_GlobalSilenceMutation : C_Mutation<M_GlobalSilenceMutation>
{
	/// <summary>
	/// A single status controller, looked up once by status type and shared by all instances.
	/// </summary>
	private static readonly IC_Status<M_SilentStatus> _statusController = M_Status.LookForController<M_SilentStatus>();

	private const float _SOUND_TRANSIT_TIME = 1.0f;

	private CoroutineHandle _soundHandle;

	//------------------------------------------------------------------------------------------------------------

	public C_GlobalSilenceMutation(M_GlobalSilenceMutation _model, bool fromSave, JObject parameters)
		: base(_model, fromSave, parameters)
	{
		session.triggers.Get<bool>(M_SessionTriggers._beforeFight).Subscribe(OnFightBegin);
		session.triggers.Get<bool>(M_SessionTriggers._afterFight).Subscribe(OnFightEnd);
		model.OnDispose += OnDispose;
	}

	private void OnDispose()
	{
		session.triggers.Get<bool>(M_SessionTriggers._beforeFight).Unsubscribe(OnFightBegin);
		session.triggers.Get<bool>(M_SessionTriggers._afterFight).Unsubscribe(OnFightEnd);
	}

	private void OnFightBegin(bool value)
	{
		CList<M_Unit> units = model.team.units;

		for (int i = 0; i < units.Count; i++)
			SilenceUnit(units[i]);

		units = model.team.enemy.units;
		
		for (int i = 0; i < units.Count; i++)
			SilenceUnit(units[i]);

		Services.SoundFX.SetLowpassing(true, _SOUND_TRANSIT_TIME);
		// Starts the fade back early so that it ends along with the silence. Example: duration 5
		// schedules UnpassSound at 4 s, and its 1 s transition ends at 5 s.
		_soundHandle = Timing.CallDelayed(model.duration - _SOUND_TRANSIT_TIME, UnpassSound);
	}

	private void OnFightEnd(bool value)
	{
		// If the delayed call already ran, the sound is already restored.
		if (!_soundHandle.IsRunning)
			return;

		_soundHandle.IsRunning = false;
		UnpassSound();
	}

	private void SilenceUnit(M_Unit unit)
	{
		// Reuses the unit's existing silent status or creates one, then activates it for the full
		// duration again.
		M_SilentStatus status =
			_statusController.GetStatus(unit) ??
			_statusController.CreateStatus(unit, StatusScope.Timed, StatusPriority.Temporary, model, null, true);

		_statusController.Activate(status, model.duration);
	}

	private void UnpassSound()
	{
		Services.SoundFX.SetLowpassing(false, _SOUND_TRANSIT_TIME);
	}

}
