// Stands in for the Unity player (host): the editor scene's two EasyJoysticks worked by a thumb, over frames at the joystick's speed while other commands go on: the move joystick walks the viewer (FPS) along its heading, the look joystick turns and tilts it; each reports isTouching while it acts.
using System;
using System.Collections.Generic;
using System.Globalization;
using UnityEngine;

namespace UnityPlayer
{
    public class Joysticks
    {
        public const string MovePath = "/Joysticks/MoveJoystick";
        public const string LookPath = "/Joysticks/LookJoystick";
        public const string ViewerPath = "/FPS";
        public const string TurnPath = ViewerPath + "/RotateX";
        public const string TiltPath = TurnPath + "/RotateY";
        const float WalkSpeed = 1.5f;
        const float TurnSpeed = 90f;

        readonly float frameTime;
        readonly Dictionary<EasyJoystick, Queue<Action>> strokes = new Dictionary<EasyJoystick, Queue<Action>>();

        public Joysticks(float frameTime)
        {
            this.frameTime = frameTime;
        }

        /// <summary>
        /// "walk forward [right]" in metres: the move joystick carries the viewer that far along
        /// and across its heading.
        /// </summary>
        public string Walk(string args)
        {
            float[] values;
            EasyJoystick stick;
            string error = Prepare(MovePath, args, out stick, out values);
            if (error != null)
            {
                return error;
            }
            Transform viewer = GameObject.Find(ViewerPath).transform;
            Quaternion heading = Quaternion.Euler(0f, GameObject.Find(TurnPath).transform.localEulerAngles.y, 0f);
            Vector3 step = heading * new Vector3(values.Length > 1 ? values[1] : 0f, 0f, values[0]);
            Stroke(stick, step.magnitude / WalkSpeed, part => viewer.position += step * part);
            return null;
        }

        /// <summary>
        /// "look turn [tilt]" in degrees: the look joystick turns the viewer right and tilts it
        /// down (negative values the other way).
        /// </summary>
        public string Look(string args)
        {
            float[] values;
            EasyJoystick stick;
            string error = Prepare(LookPath, args, out stick, out values);
            if (error != null)
            {
                return error;
            }
            Transform turn = GameObject.Find(TurnPath).transform, tilt = GameObject.Find(TiltPath).transform;
            float yaw = values[0], pitch = values.Length > 1 ? values[1] : 0f;
            Stroke(stick, Mathf.Max(Mathf.Abs(yaw), Mathf.Abs(pitch)) / TurnSpeed, part =>
            {
                turn.localEulerAngles += new Vector3(0f, yaw * part, 0f);
                tilt.localEulerAngles += new Vector3(pitch * part, 0f, 0f);
            });
            return null;
        }

        /// <summary>
        /// Applies each held joystick's share of its stroke for the next frame; call once before
        /// each frame.
        /// </summary>
        public void BeforeFrame()
        {
            foreach (KeyValuePair<EasyJoystick, Queue<Action>> held in strokes)
            {
                held.Key.isTouching = held.Value.Count > 0;
                if (held.Value.Count > 0)
                {
                    held.Value.Dequeue()();
                }
            }
        }

        string Prepare(string path, string args, out EasyJoystick stick, out float[] values)
        {
            stick = null;
            values = Array.ConvertAll(args.Split(new[] { ' ', '\t' }, StringSplitOptions.RemoveEmptyEntries),
                v => float.TryParse(v, NumberStyles.Float, CultureInfo.InvariantCulture, out float f) ? f : float.NaN);
            if (values.Length < 1 || values.Length > 2 || Array.Exists(values, float.IsNaN))
            {
                return "expected one or two numbers";
            }
            GameObject go = GameObject.Find(path);
            if (go == null)
            {
                return "the joystick is not shown";
            }
            stick = go.GetComponent<EasyJoystick>();
            if (!stick.enabled)
            {
                return "the joystick is switched off";
            }
            if (!strokes.ContainsKey(stick))
            {
                strokes[stick] = new Queue<Action>();
            }
            return null;
        }

        void Stroke(EasyJoystick stick, float seconds, Action<float> move)
        {
            int frames = Math.Max(1, Mathf.CeilToInt(seconds / frameTime));
            for (int i = 0; i < frames; i++)
            {
                strokes[stick].Enqueue(() => move(1f / frames));
            }
            stick.isTouching = true;
        }
    }
}
