using UnityEngine;

/// <summary>
/// Told by SceneMeshLoader how a scene load goes.
/// </summary>
public interface SceneMeshLoadingListener
{
    void StartLoading();

    void NotifyProgress(float progress);

    void PostProcessApartment(Transform apartmentExport);

    void SetInitialPosition();

    void GetFurnitureDatas(object datas);

    void DoneLoading();
}
