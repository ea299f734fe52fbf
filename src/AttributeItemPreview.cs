/*
 * Shows one furniture attribute as a name/value pair with a selectable button. Init fills and lays
 * out the labels, and Select switches between the selected and normal look. OnClick reports the
 * row to onSelect only when its btnSelect is the clicked button.
 */
using UnityEngine;
using Brateza.Melmelio.Model;

public class AttributeItemPreview : MonoBehaviour
{
    public Transform btnSelect;
    public UILabel lblName;
    public UILabel lblValue;
    public OnSelect onSelect;

    public Color selectColor;
    public GameObject goLine;
    public GameObject[] activateGos;
    public GameObject[] deactivateGos;

    #region private

    GameObject _thisGo;
    /// <summary>
    /// Caches gameObject on first use, so Show does not look it up again.
    /// </summary>
    GameObject thisGo
    {
        get
        {
            if(_thisGo == null)
            {
                _thisGo = gameObject;
            }
            return _thisGo;
        }
    }
    #endregion

    public void Init(FurnitureAttribute attribute, bool showLine = true)
    {
        lblName.text = attribute.AttributeType;
        lblValue.text = attribute.Lable;
        // Puts the value label 20 units past the end of the name label; for example, a name at x
        // 10 with width 80 puts the value at x 110.
        float x = lblName.transform.localPosition.x + lblName.width + 20;
        Vector3 pos = lblValue.transform.localPosition;
        lblValue.transform.localPosition = new Vector3(x,pos.y,pos.z);

        goLine.SetActive(showLine);
        // Gives the select button a collider so it can receive the clicks that OnClick checks.
        NGUITools.AddWidgetCollider(btnSelect.gameObject, true);
    }

    public void Show(bool isShow)
    {
        thisGo.SetActive(isShow);
    }

    public void Select(bool isSelect)
    {
        lblName.color = isSelect ? selectColor : Color.white;
        for (int i = 0; i < activateGos.Length; ++i)
        {
            activateGos[i].SetActive(isSelect);
        }
        for (int i = 0; i < deactivateGos.Length; ++i)
        {
            deactivateGos[i].SetActive(!isSelect);
        }
    }

    public void OnClick()
    {
        Transform click = EventHelper.GetClickButton();
        if (null == click) {
            return;
        }

        if(click == btnSelect)
        {
            if (onSelect != null)
            {
                onSelect(this);
            }
        }
    }

    public delegate void OnSelect(AttributeItemPreview preview);

}
