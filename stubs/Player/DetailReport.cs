// Stands in for the Unity player (host): what a user sees of the furniture detail view's model and info panel, read from the code's own objects.
using System.Globalization;
using System.IO;
using System.Linq;
using UnityEngine;

namespace UnityPlayer
{
    public static class DetailReport
    {
        public static void Write(TextWriter output, UIView_FurnitureDetail view)
        {
            output.WriteLine("  detail pieces: {0}", string.Join(" ", view.GetComponentsInChildren<FurniturePreview>().Where(p => p.furnitureData != null)
                .OrderBy(p => p.ID).Select(p => p.furnitureData.ToString())));
            Transform container = view.transform.Find("detailContainer");
            FurnitureDataWrapper model = container.GetComponentInChildren<FurnitureDataWrapper>();
            if (model)
            {
                output.WriteLine(string.Format(CultureInfo.InvariantCulture, "  detail model {0} turned {1:0} tilted {2:0} scale {3:0.##}", model.fData,
                    SceneReport.Degrees(model.transform.localEulerAngles.y), SceneReport.Degrees(container.localEulerAngles.x), model.transform.localScale.x));
            }
            else
            {
                output.WriteLine("  detail model loading");
            }
            output.WriteLine(string.Format(CultureInfo.InvariantCulture, "  detail info panel at x {0:0.#}, camera view from x {1:0.###}",
                view.transform.Find("infoAreaTweener").localPosition.x, view.detailCam.rect.x + 0f));
        }
    }
}
