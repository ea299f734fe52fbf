// Stands in for the Unity player (host): what a user sees of the 3D scene while UIView_Main is open, read from the code's own objects: viewer, rooms, furniture, lights, progress bar, camera, joysticks, mini-map, lightmaps.
using System.IO;
using System.Linq;
using UnityEngine;

namespace UnityPlayer
{
    public static class SceneReport
    {
        public static void Write(TextWriter output)
        {
            SimpleExperience experience = SimpleExperience.staticMe;
            Transform apartment = experience.CurExportApartment;
            Transform viewer = experience.FPSTrans;
            Transform room = apartment ? experience.GetFPSRoom() : null;
            output.WriteLine("  scene viewer at {0} heading {1:0} tilt {2:0} in {3}", Point(viewer.position),
                Degrees(GameObject.Find(Joysticks.TurnPath).transform.localEulerAngles.y), Degrees(GameObject.Find(Joysticks.TiltPath).transform.localEulerAngles.x),
                room ? room.name : "no room");
            if (apartment)
            {
                output.WriteLine("  scene rooms shown: {0}", string.Join(" ", (experience.ShowRoomsTrans ?? new Transform[0]).Where(r => r).Select(r => r.name)));
                output.WriteLine("  scene furniture active: {0}", string.Join(" ", Object.FindObjectsOfType<FurnitureDataWrapper>()
                    .Where(w => w.gameObject.activeInHierarchy).Select(w => w.fData.ToString()).OrderBy(s => s)));
                if (CameraScript.highlightObject)
                {
                    output.WriteLine("  scene furniture highlighted: {0}", CameraScript.highlightObject.GetComponent<FurnitureDataWrapper>().fData);
                }
                Light[] lights = apartment.GetComponentsInChildren<Light>(true);
                output.WriteLine("  scene lights on: {0} of {1}", lights.Count(l => l.enabled && l.gameObject.activeInHierarchy), lights.Length);
                output.WriteLine("  scene lightmaps: {0}", string.Join(" ", (LightmapSettings.lightmaps ?? new LightmapData[0])
                    .Where(m => m != null && m.lightmapFar != null).Select(m => m.lightmapFar.name)));
            }
            ProgressBarHandler progress = Object.FindObjectOfType<ProgressBarHandler>();
            output.WriteLine("  scene progress {0}", (progress.label.text + (progress.Container.activeSelf ? " shown" : " hidden")).Trim());
            output.WriteLine("  scene camera field of view {0:0.#}", experience.mainCamera.fieldOfView);
            output.WriteLine("  scene joysticks {0}", experience.goJoystickMainView.activeSelf
                ? "shown" + string.Concat(experience.goJoystickMainView.GetComponentsInChildren<EasyJoystick>().Where(j => j.isTouching).Select(j => ", " + j.name + " touched"))
                : "hidden");
            ApartmentMap map = Object.FindObjectOfType<ApartmentMap>();
            if (map)
            {
                Vector3 mark = UICamera.mainCamera.WorldToScreenPoint(map.transMark.position);
                output.WriteLine("  scene map mark at screen ({0:0}, {1:0}), big map {2}", mark.x, mark.y, map.goBigMap.activeSelf ? "open" : "closed");
            }
        }

        static string Point(Vector3 p)
        {
            return string.Format(System.Globalization.CultureInfo.InvariantCulture, "({0:0.00}, {1:0.00}, {2:0.00})", Round(p.x, 2), Round(p.y, 2), Round(p.z, 2));
        }

        internal static float Degrees(float angle)
        {
            return Round(((angle + 180f) % 360f + 360f) % 360f - 180f, 0);
        }

        /// <summary>
        /// Rounded, with no negative zero.
        /// </summary>
        static float Round(float value, int digits)
        {
            return (float)System.Math.Round(value, digits) + 0f;
        }
    }
}
