/*
 * Immutable pair of a message text and a start flag.
 */
namespace TechLocation.Models;

public record MessageData(string Message, bool Start);
