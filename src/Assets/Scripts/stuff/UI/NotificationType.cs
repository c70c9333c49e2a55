/*
 * Declares the four notification kinds: success, error, warning and info.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;

public enum NotificationType
{
    Success,
    Error,
    Warning,
    Info
}
