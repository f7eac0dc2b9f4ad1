/*
 * Generic wrapper that carries one result of type T in Value.
 */
namespace Cybevia.Framework.TCP.TEF.Data;

public class TefResponse<T>
{
    public T Value { get; set; }
}
