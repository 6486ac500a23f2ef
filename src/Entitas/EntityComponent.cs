/*
 * Gives Entity a typed property, a has-check and Add, Replace and Remove methods for each game
 * component, each addressing its slot through the matching GameComponentIds constant. Add and
 * Replace both take an instance from the slot's reuse stack via CreateComponent, overwrite every
 * field from the arguments, and hand it to AddComponent or ReplaceComponent. The instance that a
 * replace or remove discards is pushed back onto that stack. Add throws if the slot is already
 * filled, while Replace adds or overwrites; every method throws on a destroyed entity.
 */
namespace Entitas {
    public partial class Entity {
        /// <summary>
        /// Reading animator on an entity without the component throws
        /// EntityDoesNotHaveComponentException, so check hasAnimator first.
        /// </summary>
        public BrataRen.CityMerge.Components.AnimatorComponent animator { get { return (BrataRen.CityMerge.Components.AnimatorComponent) GetComponent(GameComponentIds.Animator); } }

        public bool hasAnimator { get { return HasComponent(GameComponentIds.Animator); } }

        /// <summary>
        /// Returns the same entity, so calls can be chained, e.g. entity.AddAnimator(a).AddView(go,
        /// 3).
        /// </summary>
        public Entity AddAnimator(UnityEngine.Animator newAnimator) {
            var component = CreateComponent<BrataRen.CityMerge.Components.AnimatorComponent>(GameComponentIds.Animator);
            component.animator = newAnimator;
            return AddComponent(GameComponentIds.Animator, component);
        }

        /// <summary>
        /// Unlike AddAnimator, this never throws for an existing component. It swaps in a fresh
        /// instance and raises OnComponentReplaced, or adds one and raises OnComponentAdded if the
        /// slot was empty.
        /// </summary>
        public Entity ReplaceAnimator(UnityEngine.Animator newAnimator) {
            var component = CreateComponent<BrataRen.CityMerge.Components.AnimatorComponent>(GameComponentIds.Animator);
            component.animator = newAnimator;
            ReplaceComponent(GameComponentIds.Animator, component);
            return this;
        }

        /// <summary>
        /// Throws if no animator component is present; the removed instance goes back onto the
        /// slot's stack for later Add or Replace calls.
        /// </summary>
        public Entity RemoveAnimator() {
            return RemoveComponent(GameComponentIds.Animator);
        }
    }
}
namespace Entitas {
    public partial class Entity {
        public BrataRen.CityMerge.Components.BuildingComponent building { get { return (BrataRen.CityMerge.Components.BuildingComponent) GetComponent(GameComponentIds.Building); } }

        public bool hasBuilding { get { return HasComponent(GameComponentIds.Building); } }

        /// <summary>
        /// All four fields are assigned every time, because an instance taken from the stack still
        /// holds the values of the entity it last belonged to.
        /// </summary>
        public Entity AddBuilding(BrataRen.CityMerge.BuildingType newBuildingType, string newId, int newLevel, string newPrefabPath) {
            var component = CreateComponent<BrataRen.CityMerge.Components.BuildingComponent>(GameComponentIds.Building);
            component.buildingType = newBuildingType;
            component.id = newId;
            component.level = newLevel;
            component.prefabPath = newPrefabPath;
            return AddComponent(GameComponentIds.Building, component);
        }

        /// <summary>
        /// No call changes just one building field. To raise only the level, pass the other values
        /// back in, e.g. ReplaceBuilding(building.buildingType, building.id, building.level + 1,
        /// building.prefabPath).
        /// </summary>
        public Entity ReplaceBuilding(BrataRen.CityMerge.BuildingType newBuildingType, string newId, int newLevel, string newPrefabPath) {
            var component = CreateComponent<BrataRen.CityMerge.Components.BuildingComponent>(GameComponentIds.Building);
            component.buildingType = newBuildingType;
            component.id = newId;
            component.level = newLevel;
            component.prefabPath = newPrefabPath;
            ReplaceComponent(GameComponentIds.Building, component);
            return this;
        }

        /// <summary>
        /// Afterwards hasBuilding is false, and the building property throws until a building is
        /// added again.
        /// </summary>
        public Entity RemoveBuilding() {
            return RemoveComponent(GameComponentIds.Building);
        }
    }
}
namespace Entitas {
    public partial class Entity {
        public BrataRen.CityMerge.Components.CrateComponent crate { get { return (BrataRen.CityMerge.Components.CrateComponent) GetComponent(GameComponentIds.Crate); } }

        public bool hasCrate { get { return HasComponent(GameComponentIds.Crate); } }

        /// <summary>
        /// Sets all four crate fields on a possibly reused instance; throws
        /// EntityAlreadyHasComponentException if the entity already has a crate.
        /// </summary>
        public Entity AddCrate(string newCrateId, string newCratePrefabPath, BrataRen.CityMerge.BuildingVO newBuildingData, bool newWasPurchased) {
            var component = CreateComponent<BrataRen.CityMerge.Components.CrateComponent>(GameComponentIds.Crate);
            component.crateId = newCrateId;
            component.cratePrefabPath = newCratePrefabPath;
            component.buildingData = newBuildingData;
            component.wasPurchased = newWasPurchased;
            return AddComponent(GameComponentIds.Crate, component);
        }

        /// <summary>
        /// Changing wasPurchased alone still means passing the other three fields again, since
        /// every call fills a whole component.
        /// </summary>
        public Entity ReplaceCrate(string newCrateId, string newCratePrefabPath, BrataRen.CityMerge.BuildingVO newBuildingData, bool newWasPurchased) {
            var component = CreateComponent<BrataRen.CityMerge.Components.CrateComponent>(GameComponentIds.Crate);
            component.crateId = newCrateId;
            component.cratePrefabPath = newCratePrefabPath;
            component.buildingData = newBuildingData;
            component.wasPurchased = newWasPurchased;
            ReplaceComponent(GameComponentIds.Crate, component);
            return this;
        }

        public Entity RemoveCrate() {
            return RemoveComponent(GameComponentIds.Crate);
        }
    }
}
namespace Entitas {
    public partial class Entity {
        public BrataRen.CityMerge.Components.ExperienceComponent experience { get { return (BrataRen.CityMerge.Components.ExperienceComponent) GetComponent(GameComponentIds.Experience); } }

        public bool hasExperience { get { return HasComponent(GameComponentIds.Experience); } }

        /// <summary>
        /// Throws if an experience component is already attached, e.g. calling AddExperience(10)
        /// twice on one entity fails on the second call; use ReplaceExperience(10) where the
        /// component may already exist.
        /// </summary>
        public Entity AddExperience(int newExpGain) {
            var component = CreateComponent<BrataRen.CityMerge.Components.ExperienceComponent>(GameComponentIds.Experience);
            component.expGain = newExpGain;
            return AddComponent(GameComponentIds.Experience, component);
        }

        /// <summary>
        /// Replacing with the same expGain still stores a different instance and raises
        /// OnComponentReplaced, because replaceComponent compares instances by reference, not by
        /// value.
        /// </summary>
        public Entity ReplaceExperience(int newExpGain) {
            var component = CreateComponent<BrataRen.CityMerge.Components.ExperienceComponent>(GameComponentIds.Experience);
            component.expGain = newExpGain;
            ReplaceComponent(GameComponentIds.Experience, component);
            return this;
        }

        public Entity RemoveExperience() {
            return RemoveComponent(GameComponentIds.Experience);
        }
    }
}
namespace Entitas {
    public partial class Entity {
        public BrataRen.CityMerge.Components.GridComponent grid { get { return (BrataRen.CityMerge.Components.GridComponent) GetComponent(GameComponentIds.Grid); } }

        public bool hasGrid { get { return HasComponent(GameComponentIds.Grid); } }

        /// <summary>
        /// dimensions and gridPosition are both CityIntVector2 values and are always set together.
        /// </summary>
        public Entity AddGrid(BrataRen.CityMerge.CityIntVector2 newDimensions, BrataRen.CityMerge.CityIntVector2 newGridPosition) {
            var component = CreateComponent<BrataRen.CityMerge.Components.GridComponent>(GameComponentIds.Grid);
            component.dimensions = newDimensions;
            component.gridPosition = newGridPosition;
            return AddComponent(GameComponentIds.Grid, component);
        }

        /// <summary>
        /// Changing only the position still passes the current dimensions back in, e.g.
        /// ReplaceGrid(grid.dimensions, newPosition).
        /// </summary>
        public Entity ReplaceGrid(BrataRen.CityMerge.CityIntVector2 newDimensions, BrataRen.CityMerge.CityIntVector2 newGridPosition) {
            var component = CreateComponent<BrataRen.CityMerge.Components.GridComponent>(GameComponentIds.Grid);
            component.dimensions = newDimensions;
            component.gridPosition = newGridPosition;
            ReplaceComponent(GameComponentIds.Grid, component);
            return this;
        }

        public Entity RemoveGrid() {
            return RemoveComponent(GameComponentIds.Grid);
        }
    }
}
namespace Entitas {
    public partial class Entity {
        public BrataRen.CityMerge.Components.MysteryBoxComponent mysteryBox { get { return (BrataRen.CityMerge.Components.MysteryBoxComponent) GetComponent(GameComponentIds.MysteryBox); } }

        public bool hasMysteryBox { get { return HasComponent(GameComponentIds.MysteryBox); } }

        /// <summary>
        /// The argument order is prefabPath first and crateId second, the reverse of AddCrate,
        /// which takes the crate id first.
        /// </summary>
        public Entity AddMysteryBox(string newPrefabPath, string newCrateId) {
            var component = CreateComponent<BrataRen.CityMerge.Components.MysteryBoxComponent>(GameComponentIds.MysteryBox);
            component.prefabPath = newPrefabPath;
            component.crateId = newCrateId;
            return AddComponent(GameComponentIds.MysteryBox, component);
        }

        /// <summary>
        /// Takes the same argument order as AddMysteryBox; swapping the two strings still compiles,
        /// since both are string.
        /// </summary>
        public Entity ReplaceMysteryBox(string newPrefabPath, string newCrateId) {
            var component = CreateComponent<BrataRen.CityMerge.Components.MysteryBoxComponent>(GameComponentIds.MysteryBox);
            component.prefabPath = newPrefabPath;
            component.crateId = newCrateId;
            ReplaceComponent(GameComponentIds.MysteryBox, component);
            return this;
        }

        public Entity RemoveMysteryBox() {
            return RemoveComponent(GameComponentIds.MysteryBox);
        }
    }
}
namespace Entitas {
    public partial class Entity {
        public BrataRen.CityMerge.Components.PartyHouseComponent partyHouse { get { return (BrataRen.CityMerge.Components.PartyHouseComponent) GetComponent(GameComponentIds.PartyHouse); } }

        public bool hasPartyHouse { get { return HasComponent(GameComponentIds.PartyHouse); } }

        /// <summary>
        /// The argument is stored in the field HavingFun, which, unlike the other components'
        /// fields, starts with a capital letter.
        /// </summary>
        public Entity AddPartyHouse(bool newHavingFun) {
            var component = CreateComponent<BrataRen.CityMerge.Components.PartyHouseComponent>(GameComponentIds.PartyHouse);
            component.HavingFun = newHavingFun;
            return AddComponent(GameComponentIds.PartyHouse, component);
        }

        /// <summary>
        /// Flipping the flag means ReplacePartyHouse(!partyHouse.HavingFun), which raises
        /// OnComponentReplaced so listeners see the change.
        /// </summary>
        public Entity ReplacePartyHouse(bool newHavingFun) {
            var component = CreateComponent<BrataRen.CityMerge.Components.PartyHouseComponent>(GameComponentIds.PartyHouse);
            component.HavingFun = newHavingFun;
            ReplaceComponent(GameComponentIds.PartyHouse, component);
            return this;
        }

        public Entity RemovePartyHouse() {
            return RemoveComponent(GameComponentIds.PartyHouse);
        }
    }
}
namespace Entitas {
    public partial class Entity {
        public BrataRen.CityMerge.Components.ShakeComponent shake { get { return (BrataRen.CityMerge.Components.ShakeComponent) GetComponent(GameComponentIds.Shake); } }

        public bool hasShake { get { return HasComponent(GameComponentIds.Shake); } }

        /// <summary>
        /// Both floats are stored as given; neither is validated or compared with the other.
        /// </summary>
        public Entity AddShake(float newShakeWaitTime, float newNextShakeTime) {
            var component = CreateComponent<BrataRen.CityMerge.Components.ShakeComponent>(GameComponentIds.Shake);
            component.shakeWaitTime = newShakeWaitTime;
            component.nextShakeTime = newNextShakeTime;
            return AddComponent(GameComponentIds.Shake, component);
        }

        /// <summary>
        /// To change only nextShakeTime, pass the existing shakeWaitTime back in, e.g. with
        /// shakeWaitTime 2, ReplaceShake(2, 12) keeps the wait and sets the next time to 12.
        /// </summary>
        public Entity ReplaceShake(float newShakeWaitTime, float newNextShakeTime) {
            var component = CreateComponent<BrataRen.CityMerge.Components.ShakeComponent>(GameComponentIds.Shake);
            component.shakeWaitTime = newShakeWaitTime;
            component.nextShakeTime = newNextShakeTime;
            ReplaceComponent(GameComponentIds.Shake, component);
            return this;
        }

        public Entity RemoveShake() {
            return RemoveComponent(GameComponentIds.Shake);
        }
    }
}
namespace Entitas {
    public partial class Entity {
        /// <summary>
        /// The component class here is named SoftCurrencyGenerator, without the Component suffix
        /// that the other component types carry.
        /// </summary>
        public BrataRen.CityMerge.Components.SoftCurrencyGenerator softCurrencyGenerator { get { return (BrataRen.CityMerge.Components.SoftCurrencyGenerator) GetComponent(GameComponentIds.SoftCurrencyGenerator); } }

        public bool hasSoftCurrencyGenerator { get { return HasComponent(GameComponentIds.SoftCurrencyGenerator); } }

        /// <summary>
        /// softCurrencyGen is a double, while the period and next time are floats; all three are
        /// set on every call.
        /// </summary>
        public Entity AddSoftCurrencyGenerator(double newSoftCurrencyGen, float newSoftCurrencyGenPeriod, float newNextSoftCurrGenTime) {
            var component = CreateComponent<BrataRen.CityMerge.Components.SoftCurrencyGenerator>(GameComponentIds.SoftCurrencyGenerator);
            component.softCurrencyGen = newSoftCurrencyGen;
            component.softCurrencyGenPeriod = newSoftCurrencyGenPeriod;
            component.nextSoftCurrGenTime = newNextSoftCurrGenTime;
            return AddComponent(GameComponentIds.SoftCurrencyGenerator, component);
        }

        /// <summary>
        /// Updating only nextSoftCurrGenTime still needs the amount and period passed back in, e.g.
        /// with a period of 5 and a next time of 20, ReplaceSoftCurrencyGenerator(gen, 5, 25) moves
        /// the next time one period later.
        /// </summary>
        public Entity ReplaceSoftCurrencyGenerator(double newSoftCurrencyGen, float newSoftCurrencyGenPeriod, float newNextSoftCurrGenTime) {
            var component = CreateComponent<BrataRen.CityMerge.Components.SoftCurrencyGenerator>(GameComponentIds.SoftCurrencyGenerator);
            component.softCurrencyGen = newSoftCurrencyGen;
            component.softCurrencyGenPeriod = newSoftCurrencyGenPeriod;
            component.nextSoftCurrGenTime = newNextSoftCurrGenTime;
            ReplaceComponent(GameComponentIds.SoftCurrencyGenerator, component);
            return this;
        }

        public Entity RemoveSoftCurrencyGenerator() {
            return RemoveComponent(GameComponentIds.SoftCurrencyGenerator);
        }
    }
}
namespace Entitas {
    public partial class Entity {
        public BrataRen.CityMerge.Components.ViewComponent view { get { return (BrataRen.CityMerge.Components.ViewComponent) GetComponent(GameComponentIds.View); } }

        public bool hasView { get { return HasComponent(GameComponentIds.View); } }

        /// <summary>
        /// entityId holds whatever int the caller passes; nothing here derives it from the entity's
        /// creationIndex.
        /// </summary>
        public Entity AddView(UnityEngine.GameObject newView, int newEntityId) {
            var component = CreateComponent<BrataRen.CityMerge.Components.ViewComponent>(GameComponentIds.View);
            component.view = newView;
            component.entityId = newEntityId;
            return AddComponent(GameComponentIds.View, component);
        }

        /// <summary>
        /// Swapping the GameObject here raises OnComponentReplaced with both the old and the new
        /// component, so a listener can reach both views.
        /// </summary>
        public Entity ReplaceView(UnityEngine.GameObject newView, int newEntityId) {
            var component = CreateComponent<BrataRen.CityMerge.Components.ViewComponent>(GameComponentIds.View);
            component.view = newView;
            component.entityId = newEntityId;
            ReplaceComponent(GameComponentIds.View, component);
            return this;
        }

        /// <summary>
        /// Nothing in this method destroys the referenced GameObject; any cleanup has to come from
        /// an OnComponentRemoved listener.
        /// </summary>
        public Entity RemoveView() {
            return RemoveComponent(GameComponentIds.View);
        }
    }
}
namespace Entitas {
    public partial class Entity {
        public BrataRen.CityMerge.Components.WorldComponent world { get { return (BrataRen.CityMerge.Components.WorldComponent) GetComponent(GameComponentIds.World); } }

        public bool hasWorld { get { return HasComponent(GameComponentIds.World); } }

        public Entity AddWorld(BrataRen.CityMerge.WorldArea.WorldType newWorldType) {
            var component = CreateComponent<BrataRen.CityMerge.Components.WorldComponent>(GameComponentIds.World);
            component.WorldType = newWorldType;
            return AddComponent(GameComponentIds.World, component);
        }

        /// <summary>
        /// Like the other Replace methods, this adds the component when the entity has none, so it
        /// also works for the first assignment.
        /// </summary>
        public Entity ReplaceWorld(BrataRen.CityMerge.WorldArea.WorldType newWorldType) {
            var component = CreateComponent<BrataRen.CityMerge.Components.WorldComponent>(GameComponentIds.World);
            component.WorldType = newWorldType;
            ReplaceComponent(GameComponentIds.World, component);
            return this;
        }

        public Entity RemoveWorld() {
            return RemoveComponent(GameComponentIds.World);
        }
    }
}
