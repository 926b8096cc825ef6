// Stand-in for the engine plug-ins the scripts use: TextMeshPro labels (TMPro), Spine skeleton
// skins (Spine, Spine.Unity) and Android push reminders (Assets.SimpleAndroidNotifications), which
// here only records what was scheduled.
using System;
using System.Collections.Generic;

namespace TMPro
{
    public class TMP_Text : UnityEngine.UI.MaskableGraphic
    {
        public virtual string text { get; set; } = string.Empty;
    }

    public class TextMeshPro : TMP_Text
    {
    }
}

namespace Spine.Unity
{
    public class SkeletonAnimator : UnityEngine.MonoBehaviour
    {
        private Spine.Skeleton cachedSkeleton;

        public Spine.Skeleton skeleton => cachedSkeleton ?? (cachedSkeleton = new Spine.Skeleton());
    }
}

namespace Spine
{
    public class Skeleton
    {
        public string skin { get; private set; }

        public void SetSkin(string skinName)
        {
            skin = skinName;
        }

        public void SetToSetupPose()
        {
        }
    }
}

namespace Assets.SimpleAndroidNotifications
{
    public enum NotificationIcon
    {
        Bell,
        Event,
        Message
    }

    public static class NotificationManager
    {
        private static int nextId;

        /// <summary>Reminders scheduled and not cancelled, oldest first.</summary>
        public static readonly List<(int id, TimeSpan delay, string title, string message)> scheduled = new List<(int, TimeSpan, string, string)>();

        public static int SendWithAppIcon(TimeSpan delay, string title, string message, UnityEngine.Color smallIconColor, NotificationIcon smallIcon = NotificationIcon.Bell)
        {
            scheduled.Add((++nextId, delay, title, message));
            return nextId;
        }

        public static void CancelAll()
        {
            scheduled.Clear();
        }
    }
}
