/*
 * Draws a win/loss/draw ratio chart from filled images, with a floored win percentage as the
 * legend and the raw counts as labels.
 */
using UnityEngine;
using UnityEngine.UI;

public class StatsDiagram : MonoBehaviour
{
	public Image WinsImage;
	public Image LossesImage;
	public Image DrawsImage;

	public Text LegendValue;
	public Text WinsValue;
	public Text LossesValue;
	public Text DrawsValue;

	public void UpdateDiagram(int wins, int losses, int draws, int total)
	{
		float winsK = 0f;
		float lossesK = 0f;
		float drawsK = 0f;

		if (total != 0)
		{
			winsK = (float)wins / (float)total;
			drawsK = (float)draws / (float)total;

			// Losses take the remainder of the whole, so with wins 3, draws 1 and total 10 they
			// get 0.6. When wins and draws are both zero, losses are computed directly instead.
			lossesK = (draws == 0 && wins == 0) ? ((float)losses / (float)total) : (1f - winsK - drawsK);
		}

		WinsImage.gameObject.SetActive(winsK >= Mathf.Epsilon);
		if (WinsImage.gameObject.activeSelf)
		{
			// When shown, the wins image is always fully filled, and the losses and draws fills
			// are drawn over it.
			WinsImage.fillAmount = 1f;
		}

		LossesImage.gameObject.SetActive(lossesK >= Mathf.Epsilon);
		if (LossesImage.gameObject.activeSelf)
		{
			LossesImage.fillAmount = lossesK;
		}

		DrawsImage.gameObject.SetActive(drawsK >= Mathf.Epsilon);
		if (DrawsImage.gameObject.activeSelf)
		{
			DrawsImage.fillClockwise = true;
			DrawsImage.fillAmount = drawsK;
		}

		LegendValue.text = string.Format("{0}%", Mathf.FloorToInt(winsK * 100f));
		WinsValue.text = wins.ToString();
		LossesValue.text = losses.ToString();
		DrawsValue.text = draws.ToString();
	}
}
