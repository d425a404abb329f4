/*
 * Mutation board model: width and height, a list of upgradable mutations, a list of simple
 * mutations and a simple-mutation count, each held by a static reactive descriptor.
 */
using Newtonsoft.Json;


public class M_Mutations : Model
{
    // Список состояний
    [JsonIgnore] public C_Mutations controller;

    public static ReactiveProperty<int> _width = new ReactiveProperty<int>();
    /// <summary>
    /// Width and height are stored ints with no check against how many mutations the lists hold.
    /// </summary>
    public int width { get => _width.Get(this); set => _width.Set(this, value); }
    public static ReactiveProperty<int> _height = new ReactiveProperty<int>();
    public int height { get => _height.Get(this); set => _height.Set(this, value); }
    public static ModelPropertyList<M_Mutation> _upgradableMutations = new ModelPropertyList<M_Mutation>();
    public CList<M_Mutation>                     upgradableMutations  { get => _upgradableMutations.Get(this); set => _upgradableMutations.Set(this, value); }
    public static ModelPropertyList<M_Mutation> _simpleMutations = new ModelPropertyList<M_Mutation>();
    public CList<M_Mutation>                     simpleMutations  { get => _simpleMutations.Get(this); set => _simpleMutations.Set(this, value); }
    public static ReactiveProperty<int>         _simpleMutationsCount             = new ReactiveProperty<int>();
    /// <summary>
    /// simpleMutationsCount is its own value; nothing here keeps it equal to simpleMutations.Count.
    /// </summary>
    public        int                           simpleMutationsCount              { get => _simpleMutationsCount.Get(this); set => _simpleMutationsCount.Set(this, value); }
}
