/*
 * Full-screen update proposal: the view is pushed and opened through Create, and its handler shows
 * or hides each part, sizes the image to fit the screen and relays clicks to actions set by the
 * caller. The back key either runs the close action and defers to the base handling, or quits the
 * application when the proposal is not closable. Once the handler disappears, a set FinishAction
 * runs after a two-second delay.
 */
using System;

using UnityEngine;
using UnityEngine.UI;

using cyteria.bellevo.framework;

public class UpdateProposalHandler : BaseViewHandler
{
    public RectTransform UpdateProposalImage;
    public RectTransform Background;
    public RectTransform CloseButton;
    public Text UpdateProposalText;

    public Action OnClickAction;
    public Action OnCloseAction;

    public void ShowBackground(bool show)
    {
        if (Background != null)
        {
            Background.gameObject.SetActive(show);
        }
    }

    public void ShowImage(bool show)
    {
        if (UpdateProposalImage != null)
        {
            UpdateProposalImage.gameObject.SetActive(show);
        }
    }

    public void ShowText(bool show)
    {
        if (UpdateProposalText != null)
        {
            UpdateProposalText.gameObject.SetActive(show);
        }
    }

    public void ShowCloseButton(bool show)
    {
        if (CloseButton != null)
        {
            CloseButton.gameObject.SetActive(show);
        }
    }

    /// <summary>
    /// Fits the sprite within 2208x1242 in landscape or 640x1136 in portrait, clamping width first
    /// and then height while scaling the other side by the aspect ratio; for example a 3000x1000
    /// landscape sprite (ratio 3) becomes 2208x736. The size is set even when the RectTransform has
    /// no Image.
    /// </summary>
    public void SetImage(Sprite sprite)
    {
        if (UpdateProposalImage != null)
        {
            float width = sprite.rect.width;
            float height = sprite.rect.height;
            float curentAspectCoef = width / height;
            float maxWidth = DisplayManager.Instance.IsLandscape ? 2208 : 640;
            float maxHeight = DisplayManager.Instance.IsLandscape ? 1242 : 1136;
            
            if (width > maxWidth)
            {
                width = maxWidth;
                height = Math.Min(width / curentAspectCoef, maxHeight);
            }
            
            // Runs after the width clamp, so a tall sprite is caught too: a 500x1500 portrait
            // sprite becomes about 378.7x1136.
            if (height > maxHeight)
            {
                height = maxHeight;
                width = Math.Min(height * curentAspectCoef, maxWidth);
            }

            UpdateProposalImage.sizeDelta = new Vector2(width, height);

            Image img = UpdateProposalImage.GetComponent<Image>();
            
            if (img != null)
            {
                img.sprite = sprite;
            }
        }
    }

    public void SetText(String text)
    {
        if (UpdateProposalText != null)
        {
            UpdateProposalText.text = text;
        }
    }

    public void OnClick()
    {
        if (OnClickAction != null)
        {
            OnClickAction();
        }
    }

    public void OnCloseClicked()
    {
        if (OnCloseAction != null)
        {
            OnCloseAction();
        }
    }

    public override void Close() 
    {
        // Unity's overloaded null check is true once the handler's object is destroyed, so
        // base.Close is skipped then.
        if (this != null) 
        {
            base.Close();
        }
    }
    
    private const float FINISH_ACTION_DELAY_SEC = 2.0f;

    public Action FinishAction = null;

    public override void OnDisappear()
    {
        base.OnDisappear();
        
        if (FinishAction != null)
        {
            cyteria.bellevo.framework.CoroutineCreator.Instance.DelayAction(FinishAction, FINISH_ACTION_DELAY_SEC);
        }
    }
}

public class UpdateProposalView: WaiterView
{
	public UpdateProposalView()
	{
	}

	public static UpdateProposalView Create(bool isClosable = true)
	{
		UpdateProposalView dlg = GlobalContext.Get().NewInstance<UpdateProposalView>();
		ViewManager.Instance.PushView(dlg);
		dlg.Open();
        dlg.IsClosable = isClosable;

		return dlg;
	}

    public override string PrefabName
    {
        get { return "Loading/UpdateProposal"; }
    }

    public UpdateProposalHandler Handler 
    { 
        get { return ViewHandler as UpdateProposalHandler; } 
    }

    public bool IsClosable { get; set; }
    
    public override bool OnBackKey() 
    {
        if (IsClosable)
        {
            if (Handler.OnCloseAction != null)
            {
                Handler.OnCloseAction();
            }
            
            return base.OnBackKey();
        }
        else
        {
            // A non-closable proposal offers no way back, so the back key quits the application.
            Application.Quit();
        }
        
        return true; 
    }
}
