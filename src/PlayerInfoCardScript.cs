/*
 * Displays a player's name, ranking and avatar on an info card. The name and ranking setters look
 * up the LocalizableText under InfoArea by path on each call. The Avatar property reads the
 * AvatarScript under AvatarArea/Avatar, and its setter copies picture and letter from another
 * script.
 */
using UnityEngine;
using cyteria.bellevo.framework;

public class PlayerInfoCardScript : MonoBehaviour
{
    private string _userName = string.Empty;
    private string _ranking = string.Empty;

    /// <summary>
    /// Plain storage; nothing on the card shows this value.
    /// </summary>
    public string MayhemID { get; set; }
    
    public string UserName
    {
        get { return _userName; }
        set
        {
            _userName = value;
            transform.Find("InfoArea/Name").GetComponent<LocalizableText>().text = _userName;
        }
    }
    public string Ranking
    {
        get { return _ranking; }
        set
        {
            _ranking = value;
            transform.Find("InfoArea/ELO").GetComponent<LocalizableText>().text = _ranking;
        }
    }

    public AvatarScript Avatar
    {
        get { return transform.Find("AvatarArea/Avatar").GetComponent<AvatarScript>(); }
        set
        {
            // note that this setter does not actually set anything
            // it just copies from another avatar script
            if (value != null)
            {
                var avatarObject = transform.Find("AvatarArea/Avatar").GetComponent<AvatarScript>();
                avatarObject.Picture = value.Picture;
                avatarObject.Letter = value.Letter;
            }
        }
    }
}
