// Does MelonLoader's part and no more: creates the info plugin and calls OnPreInitialization.
using IdleSlayerModManager.InfoPlugin;

new Plugin().OnPreInitialization();
