using System;
using System.Collections.Generic;
using System.Linq;
using BrataRen.CityMerge.Logging;
using BrataRen.Framework.DataBinding.Core;
using BrataRen.Framework.DataBinding.UnityComponents;
using BrataRen.Framework.Logger;
using BrataRen.Framework.Services;
using BrataRen.Framework.Services.Analytics;
using BrataRen.Framework.Services.Database;
using UnityEngine;
using Xunit;

namespace CityMerge.Tests
{
    [Collection("engine")]
    public class FrameworkTests
    {
        [Fact]
        public void BootRegistersEveryServiceBeforeAnyStartSoAnalyticsFindsTheDataStore()
        {
            Fresh.Engine();
            // An empty implementation list lets the test depend only on the data-store lookup.
            var analytics = new AnalyticsService(new List<AnalyticsImplementationAbstract>());
            ServiceLocator.Boot(new Dictionary<Type, IProvider>
            {
                { typeof(AnalyticsService), analytics },
                { typeof(IDataStore), new MultiBackendDatabase(new PlayerPrefsDB(encrypt: false)) },
            });
            // AnalyticsService is listed before IDataStore, yet IsReady must still be true.
            Assert.True(analytics.IsReady());
        }

        [Fact]
        public void SavedValuesSurviveAFreshLoadAndUnsavedOnesAreNotOnDisk()
        {
            Fresh.Engine();
            var db = new MultiBackendDatabase(new PlayerPrefsDB(encrypt: false));
            db.SetFloat("remainingTime", 42f);
            // With autosave false, the value stays in memory until PersistData is called.
            db.SetBool("FirstChangedWorld", true, autosave: false);

            EngineDriver.Reset();
            Assert.Equal(42f, db.GetFloat("remainingTime", 0f));
            // After the reset, the saved float is still there but the unsaved bool is gone.
            Assert.False(db.HasKey("FirstChangedWorld"));

            db.SetBool("FirstChangedWorld", true, autosave: false);
            // PersistData writes the pending bool, so it survives the next reset.
            db.PersistData();
            EngineDriver.Reset();
            Assert.True(db.GetBool("FirstChangedWorld"));
        }

        [Fact]
        public void ListBindingMakesItsItemsAndRaisesItsEventOnceTheViewIsShown()
        {
            Fresh.Engine();
            var context = new DataContext("gamedata");
            ContextManager.Inst.RegisterContext(context);
            var view = new GameObject("achievement_panel");
            var list = view.AddComponent<ListComponentBinding>();
            list.listPath = "achievements.items";
            list.itemPrefab.AddComponent<ListItemComponentBinding>();
            list.itemPrefab.SetActive(false);
            // One frame lets the components start before the view is hidden.
            EngineDriver.Step(1f / 30f);
            view.SetActive(false);
            string[] created = null;
            list.OnListItemsCreatedEvent += () => created = list.itemRoot.GetComponentsInChildren<ListItemComponentBinding>().Select(i => i.ContextPath).ToArray();

            context.SetValue("achievements_item.0.displayName", "Builder");
            var items = context.LoadObjectListIntoContext(new List<object> { new { Id = 3 }, new { Id = 7 } }, "achievements_item");
            context.SetValue("achievements.items", items);
            // No items are made while the view is inactive, even though the list path has been
            // set.
            Assert.Null(created);

            view.SetActive(true);
            // The items are created on activation. Their paths take index-based names under the
            // prefix, and the value set beforehand at index 0 is kept.
            Assert.Equal(new[] { "achievements_item.0", "achievements_item.1" }, created);
            Assert.Equal("Builder", context.GetValue<string>("achievements_item.0.displayName"));
            Assert.Equal(7, context.GetValue<int>("achievements_item.1.Id"));
        }

        [Fact]
        public void AnUnknownLogCategoryStillLogs()
        {
            Fresh.Engine();
            GGLogger.GetLogWriter("NoSuchCategory").Critical("still logged");
            // A category that is not defined still logs, with the category name in brackets, and a
            // critical message lands in EngineDriver.Errors.
            Assert.Contains("[NoSuchCategory] still logged", EngineDriver.Errors);
            // Nothing is asserted here; the test fails only if the braces are treated as a format
            // string and throw.
            DebugLogging.DebugFormat("{\"gold\":1}"); // braces in a message are text, not a format
        }
    }
}
