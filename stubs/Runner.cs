// Stand-in for the Unity player and its screen: runs the frame loop in real time (about 60 frames a second),
// reads the typed commands of the design (one a line on stdin) and prints the text display of `show`.
using System;
using System.Collections.Concurrent;
using System.Diagnostics;
using System.Globalization;
using System.Linq;
using System.Text;
using System.Threading;
using Photon.Pun;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Debug = UnityEngine.Debug;

namespace StandIn
{
    public static class Runner
    {
        static readonly ConcurrentQueue<string> commands = new ConcurrentQueue<string>();
        static GameObject dragged;
        static float dragFrom, dragTo, dragStart, busyUntil;

        public static void Run()
        {
            CultureInfo.DefaultThreadCurrentCulture = CultureInfo.CurrentCulture = CultureInfo.InvariantCulture;
            new Thread(() =>
            {
                string line;
                while ((line = Console.ReadLine()) != null) commands.Enqueue(line);
                commands.Enqueue("quit");
            }) { IsBackground = true }.Start();

            var clock = Stopwatch.StartNew();
            while (true)
            {
                float now = (float)clock.Elapsed.TotalSeconds;
                // deltaTime is the raw wall-clock gap with no cap, unlike Unity, which limits it
                // to Time.maximumDeltaTime (a third of a second by default).
                Time.deltaTime = now - Time.time;
                Time.time = now;
                PhotonNetwork.Dispatch();
                Drag();
                Engine.Frame();
                Input.down.Clear();
                while (now >= busyUntil && commands.TryDequeue(out var command))
                    if (!Command(command.Trim())) { PhotonNetwork.Disconnect(); return; }
                Thread.Sleep(Math.Max(1, 16 - (int)((clock.Elapsed.TotalSeconds - now) * 1000)));
            }
        }

        static bool Command(string line)
        {
            var a = line.Split(' ', StringSplitOptions.RemoveEmptyEntries);
            if (a.Length == 0) return true;
            try
            {
                switch (a[0])
                {
                    case "quit": return false;
                    case "wait": busyUntil = Time.time + float.Parse(a[1]); break;
                    case "show": Show(); break;
                    case "mic": Devices.MicLevel = float.Parse(a[1]); break;
                    case "keys":
                        var keys = a.Skip(1).Select(Enum.Parse<KeyCode>).ToHashSet();
                        Input.down = keys.Where(k => !Input.held.Contains(k)).ToHashSet();
                        Input.held = keys;
                        break;
                    case "click": Click(Find(a[1]), a.Contains("right"), a.Skip(2).Where(s => int.TryParse(s, out _)).Select(int.Parse).DefaultIfEmpty(1).First()); break;
                    case "drag":
                        Drag(true);
                        dragged = Find(a[1]);
                        dragFrom = dragged.transform.position.x;
                        dragTo = float.Parse(a[2]);
                        dragStart = Time.time;
                        Input.mousePosition = dragged.transform.position;
                        Input.leftButton = true;
                        SendAll(dragged, "OnMouseDown");
                        break;
                    // onClick fires even when the Button is not interactable, unlike a real click
                    // in Unity, which a non-interactable button ignores.
                    case "press": Find(a[1]).GetComponent<Button>().onClick.Invoke(); break;
                    case "slide": Find(a[1]).GetComponent<Slider>().value = float.Parse(a[2]); break;
                    case "choose": Find(a[1]).GetComponent<TMP_Dropdown>().value = int.Parse(a[2]); break;
                    case "type": Find(a[1]).GetComponent<TMP_InputField>().text = line.Split(' ', 3).ElementAtOrDefault(2) ?? ""; break;
                    default: Debug.LogError("unknown command: " + line); break;
                }
            }
            catch (Exception e)
            {
                Debug.LogError($"{line}: {e.Message}");
            }
            return true;
        }

        static GameObject Find(string name) => GameObject.Find(name) ?? throw new ArgumentException("no active object " + name);

        static void SendAll(GameObject go, string message)
        {
            foreach (var c in go.components.OfType<MonoBehaviour>().ToList()) Engine.Send(c, message);
        }

        static void Click(GameObject go, bool right, int count)
        {
            Input.mousePosition = go.transform.position;
            for (int i = 0; i < count; i++)
            {
                // Every MonoBehaviour on the object gets these messages with no collider or
                // raycast, unlike Unity. OnMouseUpAsButton and OnMouseEnter/OnMouseExit are never
                // sent.
                SendAll(go, "OnMouseDown");
                SendAll(go, "OnMouseUp");
                // The pointer event has no EventSystem or raycast, and clickCount stays at its
                // default even for repeated clicks, where Unity counts 1, 2 and so on.
                var data = new PointerEventData(null) { button = right ? PointerEventData.InputButton.Right : PointerEventData.InputButton.Left };
                foreach (var h in go.components.OfType<IPointerClickHandler>().ToList())
                    Engine.Guard((Component)h, "OnPointerClick", () => h.OnPointerClick(data));
            }
        }

        // Moves the pointer to x over about half a second, OnMouseDrag every frame, then releases.
        static void Drag(bool finish = false)
        {
            if (dragged == null) return;
            float t = finish ? 1f : Mathf.Clamp01((Time.time - dragStart) / 0.5f);
            var p = Input.mousePosition;
            Input.mousePosition = new Vector3(Mathf.Lerp(dragFrom, dragTo, t), p.y, p.z);
            if (dragged.activeInHierarchy) SendAll(dragged, "OnMouseDrag");
            if (t < 1f) return;
            Input.leftButton = false;
            SendAll(dragged, "OnMouseUp");
            dragged = null;
        }

        static void Show()
        {
            var sb = new StringBuilder();
            foreach (var go in GameObject.all.Where(g => g.transform.parent is null).ToList()) Show(go, 0, sb);
            Console.Write(sb.Append("end show\n"));
        }

        static void Show(GameObject go, int depth, StringBuilder sb)
        {
            if (!go.activeSelf) return;
            var t = go.transform;
            sb.Append(' ', depth * 2).Append($"{go.name} x={t.position.x:F2} y={t.position.y:F2} scale={t.localScale.x:F2}");
            if (t.rotationZ != 0) sb.Append($" rot={t.rotationZ:F0}");
            foreach (var c in go.components)
            {
                switch (c)
                {
                    case Image i: sb.Append($" image={i.color}").Append(i.sprite ? " sprite=" + i.sprite.name : ""); break;
                    case TMP_Text x: sb.Append($" text=\"{x.text}\" textColor={x.color}"); break;
                    case TMP_InputField f: sb.Append($" input=\"{f.text}\""); break;
                    case TMP_Dropdown d: sb.Append($" option={d.value}"); break;
                    case Slider s: sb.Append($" value={s.value:F2}"); break;
                    case LineRenderer l:
                        var m = l.shown;
                        sb.Append($" line=({l.points[0].x:F2},{l.points[0].y:F2})-({l.points[1].x:F2},{l.points[1].y:F2}) width={l.startWidth:F2}");
                        if (m != null) sb.Append($" color={m.color}").Append(string.Concat(m.floats.Select(f => $" {f.Key}={f.Value:F2}")));
                        break;
                    case Renderer r when r.shown != null: sb.Append($" renderer={r.shown.color}"); break;
                    case AudioSource a: sb.Append(a.enabled ? $" audio volume={a.volume:F2} pan={a.panStereo:F2}" : " audio=off"); break;
                    case Rigidbody2D b when b.isKinematic: sb.Append(" kinematic"); break;
                }
            }
            sb.Append('\n');
            foreach (Transform child in t) Show(child.gameObject, depth + 1, sb);
        }
    }
}
