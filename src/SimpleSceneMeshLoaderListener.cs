using System;
using Brateza;
using UnityEngine;
using Brateza.Web;

/// <summary>
/// Loader listener whose only effect is calling onPostProcessApartment with the apartment
/// transform; every other callback does nothing.
/// </summary>
public class SimpleSceneMeshLoaderListener : SceneMeshLoadingListener
{
    public Action<Transform> onPostProcessApartment;
    public void StartLoading()
    {
    }

    public void NotifyProgress(float progress)
    {
    }

    public void PostProcessApartment(Transform apartmentExport)
    {
        if (onPostProcessApartment != null)
        {
            onPostProcessApartment(apartmentExport);
        }
    }

    public void SetInitialPosition()
    {
    }

    public void GetFurnitureDatas(object datas)
    {
    }

    public void DoneLoading()
    {
    }
}
