using System;
using Brateza;
using UnityEngine;
using Brateza.Web;

/// <summary>
/// Loader listener whose only effect is calling onPostProccesApartment with the apartment
/// transform; every other callback does nothing.
/// </summary>
public class SimpleSceneMeshLoaderListener : SceneMeshLoadingListener
{
    public Action<Transform> onPostProccesApartment;
    public void StartLoading()
    {
    }

    public void NotifyProgress(float progress)
    {
    }

    public void PostProcessApartment(Transform apartmentExport)
    {
        if (onPostProccesApartment != null)
        {
            onPostProccesApartment(apartmentExport);
        }
    }

    public void SetInitialPostion()
    {
    }

    public void GetFurnitureDatas(object datas)
    {
    }

    public void DoneLoading()
    {
    }
}
