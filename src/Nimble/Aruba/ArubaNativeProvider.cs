using System;
using System.Collections;
using UnityEngine;

namespace Nimble.Aruba
{
    /// <summary>
    /// ArubaNativeProvider implements the ArubaMessageProvider protocol as defined by the Nimble Aruba C Interface.
    /// </summary>
    public class ArubaNativeProvider : MonoBehaviour, NimbleBridge_ArubaMessageProvider.ArubaMessageProvider
    {
        /// <summary>
        /// This is an action utility delegate to handle processing responses to READ_MESSAGE after messages
        /// have completed an action.
        /// </summary>
        /// <param name="message">Message.</param>
        /// <param name="actionNeedsHandling">If set to <c>true</c> action needs handling.</param>
        public delegate void HandleActionDelegate(NimbleBridge_ArubaMessage message, bool actionNeedsHandling);

        /// <summary>
        /// This is an internal delegate used to call and call back HandleActionDelegate methods.
        /// Most provider implementations will not need to call this delegate.
        /// </summary>
        /// <param name="message">Message.</param>
        /// <param name="actionNeedsHandling">If set to <c>true</c> action needs handling.</param>
        public delegate void ProviderHandleActionDelegate(NimbleBridge_ArubaMessage message, bool actionNeedsHandling);

        public Texture2D CloseButtonTexture;
        public HandleActionDelegate HandleAction { get; set; }
        public ProviderHandleActionDelegate ProviderActionDelegate
        {
            get
            {
                return m_providerHandleActionDelegate;
            }
        }

        ProviderHandleActionDelegate m_providerHandleActionDelegate;
        ArubaUnityInterstitial CurrentAd;

        public ArubaNativeProvider()
        {
            CurrentAd = ArubaUnityInterstitial.EmptyAd;

            m_providerHandleActionDelegate = (message, m_actionNeedsHandling) =>
            {
                if (m_actionNeedsHandling)
                {
                    HandleAction(message, true);
                }
                else
                {
                    HandleAction(message, false);
                }
            };
            HandleAction = (message, m_actionNeedsHandling) =>
            {
                if (m_actionNeedsHandling && message.getAction().m_data.ContainsKey("gameToCrossPromote"))
                {
                    NimbleBridge_ArubaAppStoreView.showProduct();
                    message.trackAction();
                }
                else if (m_actionNeedsHandling && message.getAction().m_data.ContainsKey("url"))
                {
                    Application.OpenURL(message.getAction().m_data["url"]);
                    message.trackAction();
                }
            };
        }

        public Color BackgroundColor = Color.white;

        public void loadInterstitial(NimbleBridge_ArubaMessage message)
        {
            CreateAd(message);
        }

        public bool showInterstitial()
        {
            if(CurrentAd.IsLoaded) {
                CurrentAd.Show();
                return true;
            }
            return false;
        }

        private void ArubaAppStoreViewCallback(bool success) {
            #if UNITY_EDITOR
            Nimble.Util.Debugger.Debugger.Log("ArubaAppStoreViewCallback: {0}", success);
            #endif
        }

        public void CreateAd(NimbleBridge_ArubaMessage message)
        {
            CurrentAd = new ArubaUnityInterstitial(m_providerHandleActionDelegate, BackgroundColor, CloseButtonTexture);
            StartCoroutine(CurrentAd.LoadCoroutine(message));
        }

        void OnGUI()
        {
            if (CurrentAd.IsShowing)
            {
                CurrentAd.Render();
            }
        }

        void OnDestroy()
        {
            if (CurrentAd.IsLoaded)
            {
                CurrentAd.Release();
            }
        }
    }


    class ArubaUnityInterstitial
    {
        NimbleBridge_ArubaMessage m_message;
        ArubaNativeProvider.ProviderHandleActionDelegate handleActionCallback;

        Color backgroundColor;
        Texture2D backgroundTexture;
        AdImage adImage;
        Texture2D closeButtonTexture;
        Texture2D adButtonTexture;
        Texture2D adButtonBackgroundTexture;

        /// <summary>
        /// Just a fake ArubaUnityInterstitial that does nothing.
        /// </summary>
        public static readonly ArubaUnityInterstitial EmptyAd = new ArubaUnityInterstitial((message, m_actionNeedsHandling) =>{
        }, Color.clear, null);

        public ArubaUnityInterstitial(ArubaNativeProvider.ProviderHandleActionDelegate handleAction, Color backgroundColor, Texture2D closeButtonTexture)
        {
            this.backgroundColor = backgroundColor;
            this.handleActionCallback = handleAction;
            this.closeButtonTexture = closeButtonTexture;
            adImage = new AdImage();
        }

		void Awake()
		{
			adButtonBackgroundTexture = new Texture2D(1, 1);
			adButtonBackgroundTexture.SetPixel(1, 1, Color.clear);
			adButtonBackgroundTexture.Apply();
        }

        public IEnumerator LoadCoroutine(NimbleBridge_ArubaMessage message)
        {
            m_message = message;

            yield return adImage.Load(m_message.getRender().m_asset);
            if (adImage.IsLoaded())
            {
			CreateUITextures();
            IsLoaded = true;
            }
            NimbleBridge_ArubaMessageProvider.NimbleBridge_ArubaMessageProvider_LoadInterstitialComplete(message.getType(), IsLoaded);
        }

		protected void CreateUITextures() {
			backgroundTexture = new Texture2D (1, 1);
			backgroundTexture.SetPixel(1, 1, backgroundColor);
			backgroundTexture.Apply();

			adButtonTexture = new Texture2D (1, 1);
			adButtonTexture.SetPixel(1, 1, Color.clear);
			adButtonTexture.Apply();
		}

        public void Release()
        {
            IsLoaded = false;
            UnityEngine.Object.Destroy(backgroundTexture);
            UnityEngine.Object.Destroy(adImage.GetTexture());
            UnityEngine.Object.Destroy(adButtonBackgroundTexture);
            UnityEngine.Object.Destroy(adButtonTexture);
        }

        public void Show()
        {
            IsShowing = true;
        }

        public bool IsLoaded { get; protected set; }
        public bool IsShowing { get; protected set; }

        public void Close()
        {
            IsShowing = false;
            NimbleBridge_ArubaMessageProvider.NimbleBridge_ArubaMessageProvider_MessageDismissed(m_message.getType());
            Release();
        }

        public void Render()
        {
            GUI.depth = -10;

            DrawBackground();

			Rect container = new Rect (0, 0, Screen.width, Screen.height);
			DrawAdImage (container, adImage.GetTexture ());

			// Back/close button
			if (CloseButton (container)) {
				Close ();
			}
				
			// Ad Button
			if (AdButton(container))
            {
                handleActionCallback(m_message, true);
                Close();
            }
        }

		/**
		 * This draws the background of the ad. Generaly a solid color or an alpha layer.
		 */
        protected void DrawBackground()
        {
            GUI.DrawTexture(new Rect(0, 0, Screen.width, Screen.height), backgroundTexture);
        }


		/**
		 * This method draws the ad image at the front of the context area.
		 */
        protected void DrawAdImage(Rect container, Texture2D adTexture)
        {
            Rect r = new Rect(0, 0, adTexture.width, adTexture.height);
            // scale up the image so that the top/sides fit width wise
            if (r.width != container.width)
            {
                r.height = r.height * (container.width / r.width);
                r.width = container.width;
            }
            // if the height is now taller than the container we scale it down so that we fit
            if (r.height > container.height)
            {
                r.width = r.width * (container.height / r.height);
                r.height = container.height;
            }
            r.x = container.x + (container.width / 2 - r.width / 2);
            r.y = container.y + (container.height / 2 - r.height / 2);

            // Ad Image
            GUI.DrawTexture(r, adTexture);
        }

		protected bool CloseButton(Rect container) {
			float length = Mathf.Sqrt ((Mathf.Pow(container.width, 2)) + (Mathf.Pow (container.height, 2)));
			int pixelFudge = 5;
			Rect closeRect = new Rect (0, 0, length * .05f + pixelFudge, length * .05f + pixelFudge);
			closeRect.x = (container.x + container.width) - closeRect.width;
			closeRect.y = container.y;
			return GUI.Button (closeRect, closeButtonTexture, GUIStyle.none);
		}

		protected bool AdButton(Rect container) {
			return GUI.Button (container, adButtonBackgroundTexture, GUIStyle.none);
		}
    }

    public class AdImage
    {
        WWW www;
        Texture2D texture;

        public AdImage()
        {
        }

        public WWW Load(string asset)
        {
            www = new WWW(asset);
            return www;
        }

        public Texture2D GetTexture()
        {
            if (texture == null)
            {
                texture = www.texture;
            }

            return texture;
        }

        public bool IsLoaded()
        {
            return (www != null && string.IsNullOrEmpty(www.error));
        }
    }
}
