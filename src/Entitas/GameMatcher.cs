public partial class GameMatcher {

    /// <summary>
    /// Cached matcher for the Animator slot; it stays null until the Animator property is first
    /// read.
    /// </summary>
    static Entitas.IMatcher _matcherAnimator;

    /// <summary>
    /// Builds the matcher on the first read and returns the same cached instance on every later
    /// read.
    /// </summary>
    public static Entitas.IMatcher Animator { get {
        if (_matcherAnimator == null) {
            // AllOf with a single index matches entities that have an animator component, whatever
            // else they carry. The cast to Matcher is needed because componentNames is set on the
            // concrete class, not through IMatcher.
            var matcher = (Entitas.Matcher)Entitas.Matcher.AllOf(GameComponentIds.Animator);
            // Gives the matcher the same name table the pool uses, read at the same index
            // positions, so index 0 reads as Animator.
            matcher.componentNames = GameComponentIds.componentNames;
            _matcherAnimator = matcher;
        }

        return _matcherAnimator;
    }}
}
namespace Entitas {
    public partial class Pools {

        /// <summary>
        /// Holds the Game pool; it stays null until SetAllPools assigns it.
        /// </summary>
        public Pool game;

        /// <summary>
        /// Each call makes a new pool sized to GameComponentIds.TotalComponents (11 slots), with
        /// names and types from GameComponentIds; it does not store the result in game.
        /// </summary>
        public static Pool CreateGamePool() {
            return CreatePool("Game", GameComponentIds.TotalComponents, GameComponentIds.componentNames, GameComponentIds.componentTypes);
        }

        /// <summary>
        /// Builds a new one-element array on each read; before SetAllPools runs, that element is
        /// null.
        /// </summary>
        public Pool[] allPools { get {
            return new [] {
                game
            };
        }}

        /// <summary>
        /// Calling this again replaces game with a brand-new empty pool, so entities in the old
        /// pool are no longer reachable through game.
        /// </summary>
        public void SetAllPools() {
            game = CreateGamePool();
        }
    }
}
public partial class GameMatcher {

    static Entitas.IMatcher _matcherBuilding;

    /// <summary>
    /// Same cached pattern as Animator; matches any entity whose Building slot, index 1, is filled.
    /// </summary>
    public static Entitas.IMatcher Building { get {
        if (_matcherBuilding == null) {
            var matcher = (Entitas.Matcher)Entitas.Matcher.AllOf(GameComponentIds.Building);
            matcher.componentNames = GameComponentIds.componentNames;
            _matcherBuilding = matcher;
        }

        return _matcherBuilding;
    }}
}
public partial class GameMatcher {

    static Entitas.IMatcher _matcherCrate;

    /// <summary>
    /// Matches entities holding a crate component at index 2. A mystery box also carries a crateId
    /// field but is not matched here unless it has a Crate component too.
    /// </summary>
    public static Entitas.IMatcher Crate { get {
        if (_matcherCrate == null) {
            var matcher = (Entitas.Matcher)Entitas.Matcher.AllOf(GameComponentIds.Crate);
            matcher.componentNames = GameComponentIds.componentNames;
            _matcherCrate = matcher;
        }

        return _matcherCrate;
    }}
}
public partial class GameMatcher {

    static Entitas.IMatcher _matcherExperience;

    /// <summary>
    /// Matches the Experience slot, index 3.
    /// </summary>
    public static Entitas.IMatcher Experience { get {
        if (_matcherExperience == null) {
            var matcher = (Entitas.Matcher)Entitas.Matcher.AllOf(GameComponentIds.Experience);
            matcher.componentNames = GameComponentIds.componentNames;
            _matcherExperience = matcher;
        }

        return _matcherExperience;
    }}
}
public partial class GameMatcher {

    static Entitas.IMatcher _matcherGrid;

    /// <summary>
    /// Matches the Grid slot, index 4, whatever the stored dimensions are.
    /// </summary>
    public static Entitas.IMatcher Grid { get {
        if (_matcherGrid == null) {
            var matcher = (Entitas.Matcher)Entitas.Matcher.AllOf(GameComponentIds.Grid);
            matcher.componentNames = GameComponentIds.componentNames;
            _matcherGrid = matcher;
        }

        return _matcherGrid;
    }}
}
public partial class GameMatcher {

    static Entitas.IMatcher _matcherMysteryBox;

    /// <summary>
    /// Matches MysteryBox at index 5, whether or not the same entity also has a Crate.
    /// </summary>
    public static Entitas.IMatcher MysteryBox { get {
        if (_matcherMysteryBox == null) {
            var matcher = (Entitas.Matcher)Entitas.Matcher.AllOf(GameComponentIds.MysteryBox);
            matcher.componentNames = GameComponentIds.componentNames;
            _matcherMysteryBox = matcher;
        }

        return _matcherMysteryBox;
    }}
}
public partial class GameMatcher {

    static Entitas.IMatcher _matcherPartyHouse;

    /// <summary>
    /// Matches the PartyHouse slot, index 6.
    /// </summary>
    public static Entitas.IMatcher PartyHouse { get {
        if (_matcherPartyHouse == null) {
            var matcher = (Entitas.Matcher)Entitas.Matcher.AllOf(GameComponentIds.PartyHouse);
            matcher.componentNames = GameComponentIds.componentNames;
            _matcherPartyHouse = matcher;
        }

        return _matcherPartyHouse;
    }}
}
public partial class GameMatcher {

    static Entitas.IMatcher _matcherShake;

    /// <summary>
    /// Matches the Shake slot, index 7.
    /// </summary>
    public static Entitas.IMatcher Shake { get {
        if (_matcherShake == null) {
            var matcher = (Entitas.Matcher)Entitas.Matcher.AllOf(GameComponentIds.Shake);
            matcher.componentNames = GameComponentIds.componentNames;
            _matcherShake = matcher;
        }

        return _matcherShake;
    }}
}
public partial class GameMatcher {

    static Entitas.IMatcher _matcherSoftCurrencyGenerator;

    /// <summary>
    /// Matches index 8; the property keeps the component class name, which lacks the Component
    /// suffix.
    /// </summary>
    public static Entitas.IMatcher SoftCurrencyGenerator { get {
        if (_matcherSoftCurrencyGenerator == null) {
            var matcher = (Entitas.Matcher)Entitas.Matcher.AllOf(GameComponentIds.SoftCurrencyGenerator);
            matcher.componentNames = GameComponentIds.componentNames;
            _matcherSoftCurrencyGenerator = matcher;
        }

        return _matcherSoftCurrencyGenerator;
    }}
}
public partial class GameMatcher {

    static Entitas.IMatcher _matcherView;

    /// <summary>
    /// Matches the View slot, index 9.
    /// </summary>
    public static Entitas.IMatcher View { get {
        if (_matcherView == null) {
            var matcher = (Entitas.Matcher)Entitas.Matcher.AllOf(GameComponentIds.View);
            matcher.componentNames = GameComponentIds.componentNames;
            _matcherView = matcher;
        }

        return _matcherView;
    }}
}
public partial class GameMatcher {

    static Entitas.IMatcher _matcherWorld;

    /// <summary>
    /// Matches the last slot, index 10, which is TotalComponents minus one.
    /// </summary>
    public static Entitas.IMatcher World { get {
        if (_matcherWorld == null) {
            var matcher = (Entitas.Matcher)Entitas.Matcher.AllOf(GameComponentIds.World);
            matcher.componentNames = GameComponentIds.componentNames;
            _matcherWorld = matcher;
        }

        return _matcherWorld;
    }}
}
