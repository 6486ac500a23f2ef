/// <summary>
/// Marks component classes as belonging to the pool named "Game".
/// </summary>
public class GameAttribute : Entitas.CodeGenerator.PoolAttribute {

    public GameAttribute() : base("Game") {
    }
}
