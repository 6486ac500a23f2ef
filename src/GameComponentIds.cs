/// <summary>
/// Fixes the slot index of each game component. Every entity stores its components in an array of
/// TotalComponents entries addressed by these constants, and componentNames and componentTypes are
/// read at the same positions, so entry 4 of each describes Grid. Adding a component means
/// appending a constant, raising TotalComponents, and inserting its name and type at the matching
/// index; an entry out of order would label or construct the wrong component.
/// </summary>
public static class GameComponentIds {

    public const int Animator = 0;
    public const int Building = 1;
    public const int Crate = 2;
    public const int Experience = 3;
    public const int Grid = 4;
    public const int MysteryBox = 5;
    public const int PartyHouse = 6;
    public const int Shake = 7;
    public const int SoftCurrencyGenerator = 8;
    public const int View = 9;
    public const int World = 10;

    public const int TotalComponents = 11;

    public static readonly string[] componentNames = { 
        "Animator",
        "Building",
        "Crate",
        "Experience",
        "Grid",
        "MysteryBox",
        "PartyHouse",
        "Shake",
        "SoftCurrencyGenerator",
        "View",
        "World"
    };

    public static readonly System.Type[] componentTypes = { 
        typeof(BrataRen.CityMerge.Components.AnimatorComponent),
        typeof(BrataRen.CityMerge.Components.BuildingComponent),
        typeof(BrataRen.CityMerge.Components.CrateComponent),
        typeof(BrataRen.CityMerge.Components.ExperienceComponent),
        typeof(BrataRen.CityMerge.Components.GridComponent),
        typeof(BrataRen.CityMerge.Components.MysteryBoxComponent),
        typeof(BrataRen.CityMerge.Components.PartyHouseComponent),
        typeof(BrataRen.CityMerge.Components.ShakeComponent),
        typeof(BrataRen.CityMerge.Components.SoftCurrencyGenerator),
        typeof(BrataRen.CityMerge.Components.ViewComponent),
        typeof(BrataRen.CityMerge.Components.WorldComponent)
    };
}
