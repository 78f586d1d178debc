/*
 * A tappable ship info panel that expands and collapses by tweening its height, slides between two
 * vertical positions, and shows a ship's name, class and description or an empty or locked slot
 * message. Taps only work once FirstTimeFlow has reached FirstBattleReady, which Update checks
 * every frame.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using Holoville.HOTween;
using Utils;

public class ShipInfoPanel : MonoBehaviour, IPointerDownHandler, IPointerUpHandler {

	private bool m_isOpen;

    private bool m_canShow;

	[SerializeField]
	private UnityEngine.UI.Text m_shipNameText;
	[SerializeField]
	private UnityEngine.UI.Text m_shipClassText;
	[SerializeField]
	private UnityEngine.UI.Text m_shipDescription;

    [SerializeField]
    private UnityEngine.GameObject m_content;

    [SerializeField]
    private UnityEngine.UI.Text m_text;

	private Ship m_ship;
	private bool m_isEmpty;
	private bool m_isLocked;

    private bool m_canOpen = true;
    public bool canOpen
    {
        get { return m_canOpen; }
        set { m_canOpen = value; }
    }

	public void OnPointerDown(PointerEventData eventData)
	{

        if (!m_canOpen || !m_canShow)
        {
            return;
        }
		RectTransform tr = ((RectTransform)transform);
		// Killing the running tweens first stops an unfinished open, close or move from fighting
		// the new tween.
		HOTween.Kill(tr);

		if(!m_isOpen)
		{
			Open ();
		}else{
			Close ();
		}
	}
	
	public void OnPointerUp(PointerEventData eventData)
	{
		
	}

    internal void MoveUp()
    {
        HOTween.To(transform as RectTransform, 0.5f, "anchoredPosition", new Vector2(0, -113f));
    }

    internal void MoveDown()
    {
        HOTween.To(transform as RectTransform, 0.5f, "anchoredPosition", new Vector2(0, -317f));
    }

    public void Close()
	{
		m_isOpen = false;
		float s = ((RectTransform)transform).sizeDelta.x;
		// Collapses to a height of 121 over 0.2 s, keeping the current width; Open expands to 1304
		// the same way.
		HOTween.To(transform as RectTransform, 0.2f, "sizeDelta", new Vector2(s, 121));
	}

	public void Open()
	{
		float s = ((RectTransform)transform).sizeDelta.x;
		HOTween.To(transform as RectTransform, 0.2f, "sizeDelta", new Vector2(s, 1304));
		m_isOpen = true;
	}

    private void Update()
    {
        m_canShow = BehaviourSingleton<FirstTimeFlow>.Instance.GetCurrentState() >= FirstTimeFlow.FlowState.FirstBattleReady;
        m_content.SetActive(m_canShow);
    }


	void SetTexts()
	{
		// Empty takes precedence over locked, and both take precedence over ship details. In those
		// two cases the class and description texts keep whatever they showed before.
		if (m_isEmpty)
		{
			m_shipNameText.text = Localizer.Instance.Convert("%SLOT_EMPTY%");
		}
		else if (m_isLocked)
		{
			m_shipNameText.text = Localizer.Instance.Convert("%SLOT_LOCKED%");
		}
		else if (m_ship != null)
		{
			m_shipNameText.text = Localizer.Instance.Convert(m_ship.GetName());
			
			m_shipClassText.text = Localizer.Instance.Convert("%CLASS% - " + m_ship.GetClassName());
			
			m_shipDescription.text = Localizer.Instance.Convert(m_ship.GetDescription());
		}
	}

	public Ship ship
	{
		set
		{
			// Only this setter refreshes the texts, so isEmpty and isLocked must be set before
			// ship for them to show.
			m_ship = value;
			SetTexts();
		}
	}

	public bool isEmpty
	{
		set
		{
			m_isEmpty = value;
		}
	}

	public bool isLocked
	{
		set
		{
			m_isLocked = value;
		}
	}
}
