// What the screen would show, as text: the scene, the cameras, the animations played and the sounds playing.
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace Example
{
    public static class Show
    {
        public static List<string> Lines()
        {
            var lines = new List<string> { "scene: " + SceneManager.GetActiveScene().name };
            List<GameObject> objects = EngineHost.Objects().ToList();
            foreach (Camera camera in objects.SelectMany(o => o.GetComponents<Camera>()))
                lines.Add("camera " + camera.name + " on " + Screen.width + "x" + Screen.height + ": viewport " + camera.rect);
            foreach (Animator animator in objects.SelectMany(o => o.GetComponents<Animator>()))
                lines.Add("animator " + PathOf(animator.transform) + ": " + string.Join(", ", animator.history));
            foreach (AudioSource source in objects.SelectMany(o => o.GetComponents<AudioSource>()).Where(s => s.isPlaying && !s.loop))
                lines.Add("sound playing: " + source.clip.name);
            return lines;
        }

        public static string PathOf(Transform t)
        {
            return t.parent == null ? t.name : PathOf(t.parent) + "/" + t.name;
        }
    }
}
