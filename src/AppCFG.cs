/*
 * Holds the game's launch options as static fields, one per option, each tagged with a
 * ConfigOption attribute that pairs an option name with help text. The class has no logic, so
 * values are set and read only through the static fields. The options fall into groups: startup
 * and save selection, rendering, world-generation debugging, testing, networking, and
 * dedicated-server settings. Nullable numeric fields start null, a value distinct from every
 * number including zero.
 */
using System.Linq;
using UnityEngine;

public class AppCFG
{
    /// <summary>
    /// Each option name in an attribute matches its field's name exactly, and most help texts end
    /// with a usage example.
    /// </summary>
    [RENMETIX.ConfigOption("help",                   "Show list of available commands. Example: -help")]
    public static bool help;

    /// <summary>
    /// String options have no initializer and start null; per its help text this one also names the
    /// save that batch mode creates or loads.
    /// </summary>
    [RENMETIX.ConfigOption("savefile",               "Load the specified save file.  Example: -savefile=my_cool_factory")]
    public static string savefile;

    /// <summary>
    /// A ulong? holds any unsigned 64-bit seed and starts null rather than at a seed value.
    /// </summary>
    [RENMETIX.ConfigOption("mapseed",                "Use selected map seed.  Example: -mapseed=51746")]
    public static ulong? mapseed = null;

    [RENMETIX.ConfigOption("quickstartdbg",          "Launch game in developer testing mode.  Example: -quickstartdbg")]
    public static bool quickstartdbg;

    [RENMETIX.ConfigOption("skip_splash_screens",          "Skips startup spash screens.  Example: -skip_splash_screens")]
    public static bool skip_splash_screens;

    [RENMETIX.ConfigOption("worldgentest",           "Launch game in world gen testing mode.  Example: -worldgentest")]
    public static bool worldgentest;

    [RENMETIX.ConfigOption("default_chunk_view_distance", "Sets the default world view distance. Typically used in conjunction with '-worldgentest'.  Example: -default_chunk_view_distance=5")]
    public static int? default_chunk_view_distance = null;

    /// <summary>
    /// Fog start and end are separate options; their examples, 95 and 325, put the start before the
    /// end.
    /// </summary>
    [RENMETIX.ConfigOption("fog_start_distance",     "Sets the fog start distance. Example: -fog_start_distance=95")]
    public static int? fog_start_distance = null;

    [RENMETIX.ConfigOption("fog_end_distance",       "Sets the fog end distance. Example: -fog_end_distance=325")]
    public static int? fog_end_distance = null;

    [RENMETIX.ConfigOption("enable_compute_rendering_profiling", "Enables compute rendering profiling. Example: -enable_compute_rendering_profiling")]
    public static bool enable_compute_rendering_profiling;

    [RENMETIX.ConfigOption("disable_occlusion_culling", "Disables occlusion culling. Example: -disable_occlusion_culling")]
    public static bool disable_occlusion_culling;

    // World Gen options
    [RENMETIX.ConfigOption("enable_ore_vein_debugging", "Enables ore vein debugging. Example: -enable_ore_vein_debugging")]
    public static bool enable_ore_vein_debugging;

    [RENMETIX.ConfigOption("enable_ore_vein_debugging_empty_space", "Enables empty space around ore veins. Example: -enable_ore_vein_debugging_empty_space")]
    public static bool enable_ore_vein_debugging_empty_space;

    [RENMETIX.ConfigOption("enable_ore_veins_everywhere", "Enables spawning of ore veins everywhere. Example: -enable_ore_veins_everywhere")]
    public static bool enable_ore_veins_everywhere;

    // Private Testing Options
    [RENMETIX.ConfigOption("unlock_all_scannables", "Unlocks the ability to scan everything. Example: -unlock_all_scannables")]
    public static bool unlock_all_scannables;

    /// <summary>
    /// The value is in seconds, so the example 300 means five minutes.
    /// </summary>
    [RENMETIX.ConfigOption("autosave_interval", "Sets the autosave interval time in seconds. Example: -autosave_interval=300")]
    public static int? autosave_interval = null;

    // Networking/Multiplayer
    [RENMETIX.ConfigOption("batchmode",              "**EXPERIMENTAL** Start in dedicated server mode. This is a special unity command which needs to be run from the command line.  To specify what save file to create/load use the -savefile command.  Example: -batchmode -savefile=factories_with_friends")]
    public static bool batchmode;

    [RENMETIX.ConfigOption("connect_to",              "Connect to the specified ip.  Example: -connect_to=192.168.1.1")]
    public static string connect_to;

    /// <summary>
    /// This flag and is_lan_host are separate bools, and both may be set together.
    /// </summary>
    [RENMETIX.ConfigOption("is_host", "Allows other players to join this game.  Example: -is_host")]
    public static bool is_host;

    [RENMETIX.ConfigOption("is_lan_host", "Allows other players to join this game on the local network.  Example: -is_lan_host")]
    public static bool is_lan_host;

    [RENMETIX.ConfigOption("steam_server_auth_token", "Steam Game Server token. Generated from https://steamcommunity.com/dev/managegameservers/. Example: -steam_server_auth_token=B4BJ12TX6YI08K18702INE767L0W51EI")]
    public static string steam_server_auth_token;

    [RENMETIX.ConfigOption("network_ghosts_enabled", "Enables network ghosts.  Example: -network_ghosts_enabled")]
    public static bool network_ghosts_enabled;

    [RENMETIX.ConfigOption("network_ghosts_enable_local_debugging", "Enables network ghosts local debugging.  Example: -network_ghosts_enable_local_debugging")]
    public static bool network_ghosts_enable_local_debugging;

    // Dedicated Server Config
    [RENMETIX.ConfigOption("server_password", "Sets the password required to join the server. Example: -server_password=only_friends_allowed")]
    public static string server_password;

    /// <summary>
    /// Its example passes an explicit value, =true, unlike the bare flags elsewhere.
    /// </summary>
    [RENMETIX.ConfigOption("server_is_public", "Server will show up in the steam server browser. Example: -server_is_public=true")]
    public static bool server_is_public;

    [RENMETIX.ConfigOption("server_max_players", "Maximum number of players who can join your server. Example: -server_max_players=32")]
    public static int? server_max_players = null;

    [RENMETIX.ConfigOption("server_name", "The name that appears on the public server listing. Example: -server_name=HappyPlace")]
    public static string server_name;

    [RENMETIX.ConfigOption("server_world_name", "Sets the world name used for server savegames. Example: -server_world_name=DedicatedWorld")]
    public static string server_world_name;

    /// <summary>
    /// The field starts null, not at the port 3724 named in the help text.
    /// </summary>
    [RENMETIX.ConfigOption("server_port", "Sets the server port. Default port is 3724. Example: -server_port=3724")]
    public static int? server_port = null;

    /// <summary>
    /// Also starts null rather than at its documented default of 27015.
    /// </summary>
    [RENMETIX.ConfigOption("server_query_port", "Sets the server query port which is the port used by the steam server browser. Default port is 27015. Example: -server_query_port=27015")]
    public static int? server_query_port = null;

    /// <summary>
    /// The unit is kilobytes, so the example allows 1024 kilobytes of save data per unit of time.
    /// </summary>
    [RENMETIX.ConfigOption("max_transfer_rate", "Sets the max save file transfer rate in kilobytes. Example: -max_transfer_rate=1024")]
    public static int? max_transfer_rate = null;

    /// <summary>
    /// Unlike the other examples, this one gives only a folder path with no option prefix.
    /// </summary>
    [RENMETIX.ConfigOption("server_persistent_data_override_folder", "Overrides the default location of persistent data (settings, saves,..). Example: C:\\MyFoundryServerData")]
    public static string server_persistent_data_override_folder;

    [RENMETIX.ConfigOption("verbose_desync_checks", "Enables verbose desync checks: -verbose_desync_checks")]
    public static bool verbose_desync_checks;

    [RENMETIX.ConfigOption("low_performance_desync_checks", "Enables low performance desync checks: -low_performance_desync_checks")]
    public static bool low_performance_desync_checks;

    [RENMETIX.ConfigOption("slow_sim_while_players_join", "Slows the simulation down while players join the server: -slow_sim_while_players_join")]
    public static bool slow_sim_while_players_join;

    /// <summary>
    /// Only this option and the next are initialized true; every other bool option starts false.
    /// </summary>
    [RENMETIX.ConfigOption("pause_server_when_empty", "Pauses the game when noone is in the server. Example: -pause_server_when_empty")]
    public static bool pause_server_when_empty = true;

    [RENMETIX.ConfigOption("reduce_server_cpu_usage_when_empty", "Reduces cpu usage when server is empty. Example: -reduce_server_cpu_usage_when_empty")]
    public static bool reduce_server_cpu_usage_when_empty = true;


}
