// Stand-in for a gamepad, a device these machines lack.
//
// A .NET startup hook: run a game with
//   DOTNET_STARTUP_HOOKS=<absolute path to VirtualPad.dll>
//   VIRTUAL_PAD="A B X Y RightShoulder A"
// and, once the game has initialised SDL's joystick and game controller subsystems, this attaches
// an SDL virtual joystick of type game controller (SDL 2.24+, SDL_JoystickAttachVirtualEx) and
// presses the named buttons one after another: each is held about 200 ms, then released for about
// 200 ms, so a 60 fps game sees every press as a fresh one. The first press comes
// VIRTUAL_PAD_DELAY_MS (default 1500) ms after the pad is attached, so the game has run some frames.
// With 15 buttons and button mask 0x7FFF SDL maps joystick button i to controller button i, so the
// names are those of SDL_GameControllerButton and MonoGame's Buttons:
//   A B X Y Back Guide Start LeftStick RightStick LeftShoulder RightShoulder
//   DPadUp DPadDown DPadLeft DPadRight
// If VIRTUAL_PAD is unset, the hook does nothing.

using System;
using System.Runtime.InteropServices;
using System.Threading;

public static class StartupHook
{
    const string Lib = "libSDL2-2.0.so.0";
    const uint SDL_INIT_JOYSTICK = 0x200;
    const uint SDL_INIT_GAMECONTROLLER = 0x2000;

    static readonly string[] ButtonNames =
    {
        "A", "B", "X", "Y", "Back", "Guide", "Start", "LeftStick", "RightStick",
        "LeftShoulder", "RightShoulder", "DPadUp", "DPadDown", "DPadLeft", "DPadRight",
    };

    // SDL_VirtualJoystickDesc from SDL_joystick.h (SDL 2.26); the callbacks are left null.
    [StructLayout(LayoutKind.Sequential)]
    struct VirtualJoystickDesc
    {
        public ushort version, type, naxes, nbuttons, nhats, vendor_id, product_id, padding;
        public uint button_mask, axis_mask;
        public IntPtr name, userdata, Update, SetPlayerIndex, Rumble, RumbleTriggers, SetLED, SendEffect;
    }

    [DllImport(Lib)] static extern uint SDL_WasInit(uint flags);
    [DllImport(Lib)] static extern int SDL_JoystickAttachVirtualEx(ref VirtualJoystickDesc desc);
    [DllImport(Lib)] static extern IntPtr SDL_JoystickOpen(int deviceIndex);
    [DllImport(Lib)] static extern int SDL_JoystickSetVirtualButton(IntPtr joystick, int button, byte value);

    public static void Initialize()
    {
        string script = Environment.GetEnvironmentVariable("VIRTUAL_PAD");
        if (string.IsNullOrWhiteSpace(script))
            return;
        int[] presses = Array.ConvertAll(
            script.Split(' ', StringSplitOptions.RemoveEmptyEntries),
            name =>
            {
                int i = Array.IndexOf(ButtonNames, name);
                if (i < 0)
                    throw new ArgumentException("VIRTUAL_PAD: unknown button " + name);
                return i;
            });
        int delay;
        if (!int.TryParse(Environment.GetEnvironmentVariable("VIRTUAL_PAD_DELAY_MS"), out delay))
            delay = 1500;
        Thread thread = new Thread(() => Run(presses, delay));
        thread.IsBackground = true;
        thread.Start();
    }

    static void Run(int[] presses, int delay)
    {
        // The game initialises SDL itself (MonoGame: SDL_Init with joystick and game controller);
        // poll until both subsystems are up. SDL_WasInit only reads counters, so it is safe to call
        // before or during the game's SDL_Init.
        uint wanted = SDL_INIT_JOYSTICK | SDL_INIT_GAMECONTROLLER;
        while ((SDL_WasInit(wanted) & wanted) != wanted)
            Thread.Sleep(10);

        VirtualJoystickDesc desc = new VirtualJoystickDesc
        {
            version = 1,        // SDL_VIRTUAL_JOYSTICK_DESC_VERSION
            type = 1,           // SDL_JOYSTICK_TYPE_GAMECONTROLLER
            naxes = 6,          // SDL_CONTROLLER_AXIS_MAX
            nbuttons = 15,      // SDL_CONTROLLER_BUTTON_DPAD_RIGHT + 1
            button_mask = 0x7FFF,
            axis_mask = 0x3F,
            name = Marshal.StringToHGlobalAnsi("VirtualPad"),
        };
        int index = SDL_JoystickAttachVirtualEx(ref desc);
        if (index < 0)
        {
            Console.Error.WriteLine("VirtualPad: SDL_JoystickAttachVirtualEx failed");
            return;
        }
        IntPtr joystick = SDL_JoystickOpen(index);
        if (joystick == IntPtr.Zero)
        {
            Console.Error.WriteLine("VirtualPad: SDL_JoystickOpen failed");
            return;
        }

        Thread.Sleep(delay);
        foreach (int button in presses)
        {
            SDL_JoystickSetVirtualButton(joystick, button, 1);
            Thread.Sleep(200);
            SDL_JoystickSetVirtualButton(joystick, button, 0);
            Thread.Sleep(200);
        }
    }
}
