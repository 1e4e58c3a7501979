/*
 * Fills one player's row on the end-of-game screen: name, points before the modifier, the signed
 * modifier, the total and a rating image, and it sizes and places the avatar by rank. The
 * end-of-game handler also calls the update methods one at a time while its counters run.
 */
using UnityEngine;
using UnityEngine.UI;
using cyteria.bellevo.framework;


public class EOGPlayer : MonoBehaviour
{
    private const float AVATAR_SCALE_DELTA = 0.1f;
    private const float AVATAR_SHIFT = 3.0f;

    [SerializeField]
    private Text LabelUsername;
    [SerializeField]
    private Text LabelPoints;
    [SerializeField]
    private Text LabelScore;
    [SerializeField]
    private Text LabelScoreModifier;
    [SerializeField]
    private Image ImageRating;

	[SerializeField]
	private AvatarSquareScript _avatar;

	public AvatarSquareScript Avatar { get { return _avatar; } }

    public void Setup(string userName, int points, int scoreModifier, Sprite spriteRating, int rank)
    {
        LabelUsername.text = userName;
        // Points shown here are the total minus the modifier, e.g. a total of 120 with a modifier
        // of -5 shows 125.
        UpdatePoints(points - scoreModifier);
        UpdateScoreModifier(scoreModifier);
        UpdateTotal(points);
        ImageRating.sprite = spriteRating;
        var tr = Avatar.transform;
        // Each rank step shrinks the avatar by 0.1 and lowers it by 3 units; rank 2 on a scale of
        // 1 gives 0.8 and a drop of 6. The change is made from the current transform, so calling
        // Setup again compounds it.
        float newScale = tr.localScale.y - AVATAR_SCALE_DELTA * rank;
        tr.localScale = new Vector3(newScale, newScale, newScale);
        tr.localPosition = new Vector2(tr.localPosition.x, tr.localPosition.y - AVATAR_SHIFT * rank);
    }

    public void UpdatePoints(int points)
    {
        LabelPoints.text = points.ToString();
    }

    public void UpdateScoreModifier(int scoreModifier)
    {
        // Positive values get a plus sign: 5 shows "+5", 0 shows "0" and -3 keeps its own minus.
        LabelScoreModifier.text = (scoreModifier > 0 ? "+" : string.Empty) + scoreModifier.ToString();
    }

    public void UpdateTotal(int total)
    {
        LabelScore.text = total.ToString();
    }
}
