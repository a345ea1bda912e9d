/*
 * Keeps an in-memory model of a pan-tilt-zoom camera: position, motion and zoom speeds, auto-focus
 * and backlight flags, and Min, Max and Current axis values plus a HistoryObject snapshot. Every
 * method is virtual and the base bodies touch only these fields, so the base class works as a
 * bounded simulator that subclasses can override. The step methods for zoom, brightness, field
 * angle and focus add a signed delta to Current, clamp it between Min and Max, and return whether
 * the value moved. Reset restores position or speeds from their Start values, or copies one or all
 * axes from HistoryObject into Current.
 */
using System.Runtime.CompilerServices;

namespace welreTix.RemoteHelper.Classes.IotHelper
{
    /// <summary>
    /// Min, Max, Current and HistoryObject have no default value, so they must be assigned before
    /// any step method or Reset reads their members.
    /// </summary>
    internal class IPTZ
    {
        /// <summary>
        /// Define in camera/axis etc
        /// </summary>
        internal bool AutoFocusState { get; set; }
        /// <summary>
        /// When data comes form camera
        /// </summary>
        internal bool? AutoFocus { get; set; }
        /// <summary>
        /// Null means the backlight state is unknown; while it stays null, GetBackLight never
        /// changes it and returns false.
        /// </summary>
        internal bool? BackLight { get; set; }

        /// <summary>
        /// AIXS DEFAULTS
        /// </summary>
        internal PTZObject Min { get; set; }
        /// <summary>
        /// AIXS DEFAULTS
        /// </summary>
        internal PTZObject Max { get; set; }
        /// <summary>
        /// AIXS DEFAULTS
        /// </summary>
        internal PTZObject Current { get; set; }
        internal int[] CurrentSize = new int[2];
        internal PTZObject HistoryObject { get; set; }
        internal int CameraChannel { get; set; }
        internal int XPosition {get;set;}
        internal int YPosition { get; set; }
        /// <summary>
        /// StartX and StartY are the home position that SetOldPosition and Reset("Position")
        /// restore.
        /// </summary>
        internal int StartX {get;set;}
        internal int StartY { get; set; }
        /// <summary>
        /// Reset("MotionSpeed") assigns the Start array itself, so afterwards both properties refer
        /// to one array and a write to one element shows in both.
        /// </summary>
        internal int[] StartMotionSpeed { get; set; } = new int[2];
        internal int StartZoomSpeed {get;set;} 
        internal int[] CurrentMotionSpeed { get; set; } = new int[2];
        internal int CurrentZoomSpeed { get; set; }
        /// <summary>
        /// The base version ignores its arguments and reports success.
        /// </summary>
        internal virtual async Task<bool> Init(string ip,string name,string password)
        {
            return true;
        }
        /// <summary>
        /// Sets BackLight and returns true only when a known state differs from newValue; a stored
        /// false with newValue true stores true and returns true.
        /// </summary>
        internal virtual async Task<bool> GetBackLight(bool newValue)
        {
            if(BackLight.HasValue)
            {
                if(newValue != BackLight.Value)
                {
                    BackLight = newValue;
                    return true;
                }
            }
            return false;
        }
        /// <summary>
        /// The arguments are offsets added to the stored position with no bounds check, so (3, -2)
        /// from (10, 10) gives (13, 8).
        /// </summary>
        internal virtual async Task<bool> SetNewPosition(int x, int y)
        {
            XPosition = XPosition + x;
            YPosition = YPosition + y;
            return true;
        }
        internal virtual async Task<bool> SetOldPosition()
        {
            XPosition = StartX;
            YPosition = StartY;
            return true;
        }
        internal virtual List<Screen> GetCameras()
        {
            return new List<Screen>();
        }
        internal virtual void Deinit()
        {
        }
        /// <summary>
        /// Positive steps clamp at Max.Zoom and others at Min.Zoom. With Current 8 and Max 10, a
        /// step of 5 gives 13, which is over the limit, so Zoom becomes 10 and true is returned;
        /// another +5 then returns false. A zero step takes the lower branch and returns true
        /// without change.
        /// </summary>
        internal virtual async Task<bool> SetNewZoom(int newZoom)
        {
            if (newZoom > 0)
            {
                if((Current.Zoom + newZoom) <= Max.Zoom)
                {
                    Current.Zoom = Current.Zoom + newZoom;
                    return true;
                }
                else if(Current.Zoom < Max.Zoom)
                {
                    Current.Zoom = Max.Zoom;
                    return true;
                }
                return false;
            }
            else
            {
                if ((Current.Zoom + newZoom) >= Min.Zoom)
                {
                    Current.Zoom = Current.Zoom + newZoom;
                    return true;
                }
                else if (Current.Zoom > Min.Zoom)
                {
                    Current.Zoom = Min.Zoom;
                    return true;
                }
                return false;
            }
        }
        /// <summary>
        /// Same rule as GetBackLight: a null state is never overwritten, and an unchanged value
        /// returns false.
        /// </summary>
        internal virtual async Task<bool> SetAutoFocus(bool newValue)
        {
            if (AutoFocus.HasValue)
            {
                if (AutoFocus.Value != newValue)
                {
                    AutoFocus = newValue;
                    return true;
                }
            }
            return false;
        }
        /// <summary>
        /// Uses the same clamp as SetNewZoom, so Current 95 with Max 100 and a step of +10 ends at
        /// 100 and returns true.
        /// </summary>
        internal virtual async Task<bool> Brightness(int newBrightness)
        {
            if (newBrightness > 0)
            {
                if ((Current.Brightness + newBrightness) <= Max.Brightness)
                {
                    Current.Brightness = Current.Brightness + newBrightness;
                    return true;
                }
                else if (Current.Brightness < Max.Brightness)
                {
                    Current.Brightness = Max.Brightness;
                    return true;
                }
                return false;
            }
            else
            {
                if ((Current.Brightness + newBrightness) >= Min.Brightness)
                {
                    Current.Brightness = Current.Brightness + newBrightness;
                    return true;
                }
                else if (Current.Brightness > Min.Brightness)
                {
                    Current.Brightness = Min.Brightness;
                    return true;
                }
                return false;
            }
        }
        /// <summary>
        /// With Min 20 and Current 25, a step of -10 gives 15, which is below Min, so the angle is
        /// set to 20.
        /// </summary>
        internal virtual async Task<bool> FieldAngle(int angle)
        {
            if (angle > 0)
            {
                if ((Current.FieldAngle + angle) <= Max.FieldAngle)
                {
                    Current.FieldAngle = Current.FieldAngle + angle;
                    return true;
                }
                else if (Current.FieldAngle < Max.FieldAngle)
                {
                    Current.FieldAngle = Max.FieldAngle;
                    return true;
                }
                return false;
            }
            else
            {
                if ((Current.FieldAngle + angle) >= Min.FieldAngle)
                {
                    Current.FieldAngle = Current.FieldAngle + angle;
                    return true;
                }
                else if (Current.FieldAngle > Min.FieldAngle)
                {
                    Current.FieldAngle = Min.FieldAngle;
                    return true;
                }
                return false;
            }
        }
        /// <summary>
        /// False means Focus already sat at the bound in the direction of the step.
        /// </summary>
        internal virtual async Task<bool> SetFocus(int focus)
        {
            if (focus > 0)
            {
                if ((Current.Focus + focus) <= Max.Focus)
                {
                    Current.Focus = Current.Focus + focus;
                    return true;
                }
                else if (Current.Focus < Max.Focus)
                {
                    Current.Focus = Max.Focus;
                    return true;
                }
                return false;
            }
            else
            {
                if ((Current.Focus + focus) >= Min.Focus)
                {
                    Current.Focus = Current.Focus + focus;
                    return true;
                }
                else if (Current.Focus > Min.Focus)
                {
                    Current.Focus = Min.Focus;
                    return true;
                }
                return false;
            }
        }
        /// <summary>
        /// Names are matched case-sensitively, and a name that neither switch knows changes
        /// nothing.
        /// </summary>
        internal virtual async Task Reset(string ev)
        {
            switch (ev)
            {
                case "Position":
                    XPosition = StartX;
                    YPosition = StartY;
                    break;
                case "MotionSpeed":
                    CurrentMotionSpeed = StartMotionSpeed;
                    break;
                case "ZoomSpeed":
                    CurrentZoomSpeed = StartZoomSpeed;
                    break;
                default:
                switch (ev)
                {
                    // A null name restores every axis field by copying the values from
                    // HistoryObject, so later steps change Current only.
                    case null:
                        Current.Tilt = HistoryObject.Tilt;
                        Current.Pan = HistoryObject.Pan;
                        Current.Focus = HistoryObject.Focus;
                        Current.Zoom = HistoryObject.Zoom;
                        Current.Brightness = HistoryObject.Brightness;
                        Current.FieldAngle = HistoryObject.FieldAngle;
                        break;
                    case "Tilt":
                        Current.Tilt = HistoryObject.Tilt;
                        break;
                    case "Pan":
                        Current.Pan = HistoryObject.Pan;
                        break;
                    case "Focus":
                        Current.Focus = HistoryObject.Focus;
                        break;
                    case "Zoom":
                        Current.Zoom = HistoryObject.Zoom;
                        break;
                    case "Brightness":
                        Current.Brightness = HistoryObject.Brightness;
                        break;
                    case "FieldAngle":
                            Current.FieldAngle = HistoryObject.FieldAngle;
                        break;
                    default:
                        break;
                }
                break;
            }
        }
        /// <summary>
        /// The base version returns null rather than an empty array.
        /// </summary>
        internal virtual async Task<string[]?> GetTypes()
        {
            return null;
        }
    }
}
