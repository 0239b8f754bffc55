namespace Oblatix.ManicTime.Server.Plugins.TagCombinationsStore;

/// <summary>
/// A dependency of UserService that its kept code calls nothing on.
/// </summary>
public class TagCombinationListDatabase;
