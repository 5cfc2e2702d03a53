/*
 * Two record kinds, Error and Event, numbered 0 and 1.
 */
namespace alraBex.ViewModels;

public enum RecordTypeEnum
{
    Error,
    Event
}
