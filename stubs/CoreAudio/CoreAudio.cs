// Stand-in for the CoreAudio package, which is not served here: the members the softphone calls (Tools.cs,
// AudioPopUp.cs), handed on to NAudio.Wasapi for the endpoints, the defaults and the notifications. The default
// endpoint is set through Windows' policy-config COM interface.
using System.Runtime.InteropServices;
using Wasapi = NAudio.CoreAudioApi;

namespace CoreAudio;

public enum DataFlow
{
    Render,
    Capture,
    All
}

[Flags]
public enum DeviceState
{
    Active = 1,
    Disabled = 2,
    NotPresent = 4,
    Unplugged = 8,
    MaskAll = 15
}

public enum Role
{
    Console,
    Multimedia,
    Communications
}

public class MMDevice
{
    internal MMDevice(Wasapi.MMDevice device)
    {
        ID = device.ID;
        DeviceFriendlyName = device.FriendlyName;
    }

    public string ID { get; }

    /// <summary>The endpoint's name as Windows shows it, e.g. "Speakers (Realtek Audio)".</summary>
    public string DeviceFriendlyName { get; }
}

public class MMDeviceCollection : List<MMDevice>
{
    internal MMDeviceCollection(IEnumerable<MMDevice> devices) : base(devices)
    {
    }
}

public class MMDeviceEnumerator
{
    internal readonly Wasapi.MMDeviceEnumerator Endpoints = new();

    /// <param name="eventContext">Tags the caller's own changes in the package; the stand-in makes none, so it keeps no use for it.</param>
    public MMDeviceEnumerator(Guid eventContext)
    {
    }

    public MMDeviceCollection EnumerateAudioEndPoints(DataFlow dataFlow, DeviceState state) =>
        new(Endpoints.EnumerateAudioEndPoints((Wasapi.DataFlow)dataFlow, (Wasapi.DeviceState)state).Select(d => new MMDevice(d)));

    /// <summary>The default endpoint, or null when there is none.</summary>
    public MMDevice GetDefaultAudioEndpoint(DataFlow dataFlow, Role role) =>
        Endpoints.HasDefaultAudioEndpoint((Wasapi.DataFlow)dataFlow, (Wasapi.Role)role) ? new MMDevice(Endpoints.GetDefaultAudioEndpoint((Wasapi.DataFlow)dataFlow, (Wasapi.Role)role)) : null;

    public MMDevice GetDevice(string id) => new(Endpoints.GetDevice(id));

    /// <summary>Makes the device the default endpoint of its direction for every role.</summary>
    public void SetDefaultAudioEndpoint(MMDevice device)
    {
        IPolicyConfig config = (IPolicyConfig)new PolicyConfigClient();
        foreach (Role role in new[] { Role.Console, Role.Multimedia, Role.Communications })
        {
            Marshal.ThrowExceptionForHR(config.SetDefaultEndpoint(device.ID, role));
        }
    }

    [ComImport]
    [Guid("870af99c-171d-4f9e-af0d-e63df40c2bc9")]
    private class PolicyConfigClient
    {
    }

    [ComImport]
    [Guid("f8679f50-850a-41cf-9c72-430f290290c8")]
    [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    private interface IPolicyConfig
    {
        // SetDefaultEndpoint is the eleventh method; the ten before it only hold their places.
        void GetMixFormat();
        void GetDeviceFormat();
        void ResetDeviceFormat();
        void SetDeviceFormat();
        void GetProcessingPeriod();
        void SetProcessingPeriod();
        void GetShareMode();
        void SetShareMode();
        void GetPropertyValue();
        void SetPropertyValue();

        [PreserveSig]
        int SetDefaultEndpoint([MarshalAs(UnmanagedType.LPWStr)] string deviceId, Role role);
    }
}

public class DeviceStateChangedEventArgs : EventArgs
{
    public DeviceStateChangedEventArgs(string deviceId, DeviceState deviceState)
    {
        DeviceId = deviceId;
        DeviceState = deviceState;
    }

    public string DeviceId { get; }
    public DeviceState DeviceState { get; }
}

public class DefaultDeviceChangedEventArgs : EventArgs
{
    public DefaultDeviceChangedEventArgs(string deviceId, DataFlow dataFlow, Role role)
    {
        DeviceId = deviceId;
        DataFlow = dataFlow;
        Role = role;
    }

    public string DeviceId { get; }
    public DataFlow DataFlow { get; }
    public Role Role { get; }
}

/// <summary>
///     Windows' endpoint notifications as events. A default device change is raised once, for the console role that the
///     softphone reads (Windows reports it once per role).
/// </summary>
public class MMNotificationClient
{
    private readonly Wasapi.MMDeviceNotificationClient _client;

    public MMNotificationClient(MMDeviceEnumerator enumerator)
    {
        _client = enumerator.Endpoints.CreateNotificationClient(false);
        _client.DeviceStateChanged += (_, e) => DeviceStateChanged?.Invoke(this, new DeviceStateChangedEventArgs(e.DeviceId, (DeviceState)e.NewState));
        _client.DefaultDeviceChanged += (_, e) =>
        {
            if (e.Role == Wasapi.Role.Console)
            {
                DefaultDeviceChanged?.Invoke(this, new DefaultDeviceChangedEventArgs(e.DeviceId, (DataFlow)e.Flow, Role.Console));
            }
        };
    }

    public event EventHandler<DeviceStateChangedEventArgs> DeviceStateChanged;
    public event EventHandler<DefaultDeviceChangedEventArgs> DefaultDeviceChanged;
}
