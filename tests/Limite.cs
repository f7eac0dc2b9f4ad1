namespace Cybevia.Testes;

// Bounds every wait, so a broken job fails instead of hanging.
static class Limite
{
    public static readonly TimeSpan Tempo = TimeSpan.FromSeconds(10);

    public static Task<T> Limitar<T>(this Task<T> tarefa) => tarefa.WaitAsync(Tempo);
    public static Task Limitar(this Task tarefa) => tarefa.WaitAsync(Tempo);
}
