/*
 * Builds a generic toast with one text line and two buttons in LINQ to XML, reparses it into a
 * Windows XmlDocument and shows it through a new notifier with the given expiry and group name.
 */
using System;
using System.Xml.Linq;
using Windows.Data.Xml.Dom;
using Windows.UI.Notifications;

namespace MIRIVO.Cross.CommonLib.Notification
{
    public enum ToastNotificationLaunchId { FocusModeDisableWithMiravelToastNotification }
    public enum ToastNotificationCommands { FocusModeDisableWithMiravelToastNotificationButtonNo, FocusModeDisableWithMiravelToastNotificationButtonDontShowAgain }
    public enum ToastActivationType { Foreground }
    public enum ToastNotificationGroupName { FocusModeDisableWithMiravel }

    public static class ToastNotificationHelper
    {
        public static void Create2ButtonToastNotification(ToastNotificationLaunchId launchId, string text, string button1, string button2,
            ToastNotificationCommands command1, ToastNotificationCommands command2, ToastActivationType activation1, ToastActivationType activation2,
            DateTime expiration, ToastNotificationGroupName group)
        {
            // Enums become their names: launch is FocusModeDisableWithMiravelToastNotification,
            // and each button's arguments attribute holds its command's name, which comes back
            // when that button is clicked.
            var toast = new XElement("toast", new XAttribute("launch", launchId),
                new XElement("visual", new XElement("binding", new XAttribute("template", "ToastGeneric"), new XElement("text", text))),
                new XElement("actions", Action(button1, command1, activation1), Action(button2, command2, activation2)));
            var xml = new XmlDocument();
            xml.LoadXml(toast.ToString());
            // The DateTime converts to DateTimeOffset implicitly, and a Local or Unspecified kind
            // takes the local offset.
            ToastNotificationManager.CreateToastNotifier().Show(new ToastNotification(xml) { ExpirationTime = expiration, Group = group.ToString() });
        }

        private static XElement Action(string content, ToastNotificationCommands arguments, ToastActivationType activationType)
        {
            // Toast XML spells activation types in lower case, so Foreground is written as
            // foreground.
            return new XElement("action", new XAttribute("content", content), new XAttribute("arguments", arguments),
                new XAttribute("activationType", activationType.ToString().ToLowerInvariant()));
        }
    }
}
