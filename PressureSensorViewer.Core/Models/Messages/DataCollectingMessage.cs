/*
 * Immutable message with one flag saying whether data collection should run.
 */
namespace PressureSensorViewer.Core.Models.Messages;

public record DataCollectingMessage(bool CollectData);
