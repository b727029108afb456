/*
 * Holds the league list: Init asks the server, and Fox stores the answer in ligas.
 */
using Sfs2X.Entities.Data;

// Лиги: запрашиваются у сервера, ответ хранится здесь
public class Ligas
{
    public static Ligas Instance = new Ligas();
    public SFSObject ligas;

    public void Init()
    {
        Fox.Send("ligas", SFSObject.NewInstance());
    }
}
