namespace Oblatix.ManicTime.Shared;

/// <summary>
/// An argument of a request is not valid (answered with 400).
/// </summary>
public class ArgumentValidationException(string message) : Exception(message);

/// <summary>
/// The operation can't be done in the current state (answered with 400).
/// </summary>
public class OperationValidationException(string message) : Exception(message);
