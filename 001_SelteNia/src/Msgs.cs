/// Event names of the menus, the same strings that other files pass to Msg as literals.
public static class Msgs {
    public const string ON_QUICK_RACE_UPDATED = "msg.on_quick_race_updated";
    public const string ON_SWITCH_SCENE = "msg.on_switch_scene";
    public const string ON_SETTING_CHANGED = "msg.on_setting_changed";
    public const string ON_DISCORD_ACTIVITY = "msg.on_discord_activity";
    public const string ON_DIFFICULTY_CHANGED = "msg.on_difficulty_changed";
}
