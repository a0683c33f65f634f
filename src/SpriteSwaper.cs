/*
 * Shows the selected sprite on targetImage while enabled and puts back the normal sprite when
 * disabled.
 */
using UnityEngine;
using UnityEngine.UI;

public class SpriteSwaper : MonoBehaviour
{
    public Image targetImage;
    public Sprite SelectecImage;
    public Sprite normalImage;
    
    void OnEnable()
    {
        targetImage.sprite = SelectecImage; 
    }

    void OnDisable()
    {
        targetImage.sprite = normalImage;    
    }

    
}
