using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using cyteria.bellevo.framework;
using Engine;
using Game;
using Network;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
    /// <summary>
    /// The screens as the program opens them from their prefabs (the game window played from the
    /// main menu is in LocalPlayTests).
    /// </summary>
    public class ScreensTests
    {
        private readonly List<string> _logged = new List<string>();

        private static EngineAPI Engine
        {
            get { return EngineAPI.Instance; }
        }

        [Fact]
        public void EveryScreenOpensFromItsPrefabWithItsHandlerAndClosesAgain()
        {
            using (Boot.StartServer())
            {
                StartSignedIn(null);
                // The in-game screens read the match: a pass-and-play game is under way.
                UISignals.Instance.PassAndPlayWindow.Post();
                Assert.True(Boot.Until(() => Boot.Popup<PassAndPlayPopupHandler>() != null));
                PassAndPlayPopupHandler setup = Boot.Popup<PassAndPlayPopupHandler>();
                setup.PlayerNames[0].text = "Ann";
                setup.PlayerNames[1].text = "Bob";
                setup.OnPlayerNameChanged();
                setup.OnPlayPressed();
                // The device is passed to the first player, who closes the notice.
                Assert.True(Boot.Until(() => Boot.Popup<PopupDlgHandler>() != null));
                Boot.Popup<PopupDlgHandler>().OnCloseButton();
                Assert.True(Boot.Until(() => Engine.IsMatchLoaded && Engine.Match.MatchFSM.CurrentState != null && Engine.Match.MatchFSM.CurrentState.Name == "playingTurn"));

                Application.logMessageReceived += Heard;
                List<string> faults = new List<string>();

                try
                {
                    foreach (Type type in ScreenTypes())
                    {
                        _logged.Clear();
                        string fault = OpenAndClose(type);

                        if (fault != null || _logged.Count > 0)
                        {
                            faults.Add(type.Name + ": " + (fault ?? _logged[0]));
                        }
                    }
                }
                finally
                {
                    Application.logMessageReceived -= Heard;
                }

                Assert.True(faults.Count == 0, string.Join("\n", faults));
            }
        }

        /// <summary>
        /// A fresh start with the game server up, run until the guest is signed in, as the free
        /// build needs for local games.
        /// </summary>
        private static void StartSignedIn(string folder)
        {
            Boot.StartGame(folder);
            Assert.True(Boot.Until(() => NetworkState.IsConnectedToMayhem(), 60));
        }

        private void Heard(string message, string stackTrace, LogType type)
        {
            if (type == LogType.Exception || type == LogType.Error)
            {
                _logged.Add(type + " " + message + " " + stackTrace.Split('\n').FirstOrDefault());
            }
        }

        /// <summary>
        /// The game's views that have a prefab. The how-to-play guide of a seasonal event opens
        /// only while such an event runs.
        /// </summary>
        private static IEnumerable<Type> ScreenTypes()
        {
            foreach (Type type in typeof(BaseView).Assembly.GetTypes().OrderBy(t => t.Name))
            {
                if (!typeof(BaseView).IsAssignableFrom(type) || type.IsAbstract || type.GetConstructor(Type.EmptyTypes) == null || type == typeof(HowToPlayEventView))
                {
                    continue;
                }

                string prefab = ((BaseView) Activator.CreateInstance(type)).PrefabName;
                if (!string.IsNullOrEmpty(prefab) && Resources.Load("Prefabs/UI/" + prefab) != null)
                {
                    yield return type;
                }
            }
        }

        /// <summary>
        /// Pushes the view as the game does, checks it found its handlers, and closes it; the
        /// fault found, or null.
        /// </summary>
        private static string OpenAndClose(Type type)
        {
            BaseView view = (BaseView) typeof(GlobalContext).GetMethod("NewInstance").MakeGenericMethod(type).Invoke(GlobalContext.Get(), null);

            try
            {
                GlobalContext.Get().GetInstance<IViewManager>().PushView(view);
                Boot.Frames(2);

                if (view.ViewHandler == null || view.PrefabObject == null)
                {
                    return "no handler";
                }

                // The handlers the view's own properties expect (e.g. Handler => ViewHandler as XHandler).
                foreach (PropertyInfo property in type.GetProperties(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic))
                {
                    if (typeof(BaseViewHandler).IsAssignableFrom(property.PropertyType) && property.GetIndexParameters().Length == 0 && property.GetValue(view) == null)
                    {
                        return "no " + property.PropertyType.Name;
                    }
                }

                // Views whose prefab has an animator close on its events, as these calls do.
                if (view is GetReadyView)
                {
                    ((GetReadyHandler) view.ViewHandler).OnGetReadyComplete();
                }
                else if (view is EndOfGameView)
                {
                    ((EndOfGameView) view).ForceClose();
                    ((EndOfGameHandler) view.ViewHandler).OnCloseAnimFinished();
                }
                else
                {
                    view.Close();
                }

                Boot.Frames(2);
                return view.ViewHandler == null ? null : "not closed";
            }
            catch (TargetInvocationException e)
            {
                return e.InnerException.ToString();
            }
            catch (Exception e)
            {
                return e.ToString();
            }
        }
    }
}
