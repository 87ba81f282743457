/*
 * Lists four data formats with explicit values, so each numeric code stays fixed even if the
 * members are reordered.
 */
namespace MivoRia.Agent.Services.CommEng.Library.Interfaces;

public enum CoreDataFormat
{
    Json = 0,
    Binary = 1,
    JsonDictionary = 2,
    BsonDictionary = 3
}
