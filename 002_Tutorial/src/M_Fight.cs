/*
 * Fight model: elapsed time and two teams, each kept by a static descriptor whose Get and Set take
 * the owning instance.
 */
using Newtonsoft.Json;


public class M_Fight : Model
{
    // Список состояний
    [JsonIgnore] public   C_Fight controller;
    
    public static ReactiveProperty<float>             _time  = new ReactiveProperty<float>();
    public                 float                      time            { get => _time.Get(this); set => _time.Set(this, value); }

    /// <summary>
    /// Unlike _team2, this descriptor sets link, so the two teams are configured differently.
    /// </summary>
    public static ModelProperty<M_Team> _team1 = new ModelProperty<M_Team> {link = true};

    public M_Team team1 { get => _team1.Get(this); set => _team1.Set(this, value); }

    public static ModelProperty<M_Team> _team2 = new ModelProperty<M_Team>();

    public M_Team team2 { get => _team2.Get(this); set => _team2.Set(this, value); }
}
