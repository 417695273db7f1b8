/*
 * Holds Russian, Spanish, Brazilian Portuguese and Italian names and descriptions for the
 * administrator feature settings and passes them to SettingWords. Rows yields one row per setting.
 * Build turns the rows into a map from the setting name to a pair of translated name and
 * description arrays. Register walks that map and adds each language's text by its index. The
 * position of each string in an array must follow the order of Languages, because Register reads
 * both arrays by that same index.
 */
using System.Collections.Generic;

namespace CysaRa.Content
{
    /// <summary>
    /// Per-language names and descriptions for the server administrator feature settings,
    /// registered with SettingWords for each language listed here.
    /// </summary>
    internal static class QolAdminWords
    {
        /// <summary>
        /// Built once when the class initialises. Key holds the translated names and Value holds
        /// the translated descriptions.
        /// </summary>
        internal static readonly Dictionary<string, KeyValuePair<string[], string[]>> Text = Build();

        /// <summary>
        /// Static fields initialise in declaration order, so Languages is still null while Build
        /// runs; Build and Rows must not read it.
        /// </summary>
        private static Dictionary<string, KeyValuePair<string[], string[]>> Build()
        {
            Dictionary<string, KeyValuePair<string[], string[]>> words = new Dictionary<string, KeyValuePair<string[], string[]>>();
            // Each row is a setting name, a names array and a descriptions array; a repeated name
            // keeps the last row, and a row of another shape makes the casts throw
            // InvalidCastException.
            foreach (object[] row in Rows()) words[(string)row[0]] = new KeyValuePair<string[], string[]>((string[])row[1], (string[])row[2]);
            return words;
        }

        /// <summary>
        /// Adds one entry per setting per language, so 7 settings times 4 languages make 28
        /// SettingWords.Add calls.
        /// </summary>
        internal static void Register()
        {
            // Index l picks the same position in both arrays, so every array needs at least as
            // many entries as Languages; a shorter one throws IndexOutOfRangeException.
            foreach (var pair in Text)
                for (int l = 0; l < Languages.Length; l++) SettingWords.Add(Languages[l], pair.Key, pair.Value.Key[l], pair.Value.Value[l]);
        }

        /// <summary>
        /// Language names as passed to SettingWords; their order fixes which array position belongs
        /// to which language, e.g. index 3 is Italian.
        /// </summary>
        private static readonly string[] Languages = { "Russian", "Spanish", "Portuguese_Brazilian", "Italian" };

        /// <summary>
        /// Yielded lazily; Build reads the rows once, during class initialisation.
        /// </summary>
        private static IEnumerable<object[]> Rows()
        {
            // Admin building tools: the translated texts cover the adminbuild and terrain commands
            // in the F5 console and the F9 panel, and say the setting is for admins only and
            // belongs to the server.
            yield return new object[] { "Admin building tools",
                new[] { "Инструменты строительства для админов", "Herramientas de construcción para administradores", "Ferramentas de construção para administradores", "Strumenti di costruzione per amministratori" },
                new[] { "Даёт админам инструменты строительства в консоли F5 и в поиске команд панели F9: adminbuild copy берёт постройки вокруг тебя, adminbuild paste ставит их там, куда ты смотришь, adminbuild undo убирает последнюю вставку, adminbuild save и load хранят набор в файле, adminbuild grid включает сетку для строительства, а terrain level, raise, lower, smooth, paint и reset меняют рельеф там, куда ты смотришь. Изменённые постройки и земля сохраняются вместе с миром. Только для админов. Это серверная настройка.",
                        "Da a los administradores herramientas de construcción en la consola F5 y en la búsqueda de comandos del panel F9: adminbuild copy toma las piezas a tu alrededor, adminbuild paste las coloca donde miras, adminbuild undo quita el último pegado, adminbuild save y load guardan una selección en un archivo, adminbuild grid activa la cuadrícula de colocación, y terrain level, raise, lower, smooth, paint y reset remodelan el suelo donde miras. Las piezas y el terreno que cambias se guardan con el mundo. Solo para administradores. Es un ajuste del servidor.",
                        "Dá aos administradores ferramentas de construção no console F5 e na busca de comandos do painel F9: adminbuild copy pega as peças ao seu redor, adminbuild paste as coloca onde você olha, adminbuild undo retira a última colagem, adminbuild save e load guardam uma seleção em um arquivo, adminbuild grid liga a grade de posicionamento, e terrain level, raise, lower, smooth, paint e reset remodelam o chão onde você olha. As peças e o terreno que você muda são salvos com o mundo. Só para administradores. Este é um ajuste do servidor.",
                        "Dà agli amministratori strumenti di costruzione nella console F5 e nella ricerca comandi del pannello F9: adminbuild copy prende i pezzi attorno a te, adminbuild paste li mette dove guardi, adminbuild undo toglie l'ultimo incolla, adminbuild save e load tengono una selezione in un file, adminbuild grid attiva la griglia di posizionamento, e terrain level, raise, lower, smooth, paint e reset rimodellano il terreno dove guardi. I pezzi e il terreno che cambi vengono salvati con il mondo. Solo per amministratori. È un'impostazione del server." } };
            // Star ranges by biome: the texts explain that a creature's stars are raised to a
            // minimum or lowered to a maximum per biome or per boss, and that this gives bosses
            // stars.
            yield return new object[] { "Star ranges by biome",
                new[] { "Диапазоны звёзд по биомам", "Rangos de estrellas por bioma", "Faixas de estrelas por bioma", "Intervalli di stelle per bioma" },
                new[] { "Задаёт существам наименьшее и наибольшее число звёзд для каждого биома и каждого босса. Существо, появившееся с меньшим числом звёзд, поднимается до наименьшего, а с большим опускается до наибольшего. В игре у боссов нет звёзд, поэтому диапазон даёт их им. Список правится в настройке Диапазоны звёзд. Это серверная настройка.",
                        "Da a las criaturas un mínimo y un máximo de estrellas para cada bioma y cada jefe. Una criatura que aparece con menos estrellas que el mínimo sube a él, y una con más que el máximo baja a él. Los jefes empiezan sin estrellas en el juego, así que un rango se las da. Edita la lista en Rangos de estrellas. Es un ajuste del servidor.",
                        "Dá às criaturas um mínimo e um máximo de estrelas para cada bioma e cada chefe. Uma criatura que surge com menos estrelas que o mínimo sobe até ele, e uma com mais que o máximo desce até ele. Os chefes começam sem estrelas no jogo, então uma faixa lhes dá algumas. Edite a lista em Faixas de estrelas. Este é um ajuste do servidor.",
                        "Dà alle creature un minimo e un massimo di stelle per ogni bioma e ogni boss. Una creatura che compare con meno stelle del minimo sale fino ad esso, e una con più del massimo scende fino ad esso. Nel gioco i boss iniziano senza stelle, quindi un intervallo gliene dà. Modifica l'elenco in Intervalli di stelle. È un'impostazione del server." } };
            // Star ranges: the texts give the name=min-max list format, the biome and boss names
            // accepted, the Boss catch-all, which line takes priority, the cap of 10 stars, and
            // the need for the switch above.
            yield return new object[] { "Star ranges",
                new[] { "Диапазоны звёзд", "Rangos de estrellas", "Faixas de estrelas", "Intervalli di stelle" },
                new[] { "Диапазон звёзд для каждого места в виде имя=наименьшее-наибольшее через запятую, например Meadows=0-1, Plains=1-4, Eikthyr=1-2. Имена: биомы (Meadows, BlackForest, Swamp, Mountain, Plains, Mistlands, Ashlands, DeepNorth, Ocean), боссы (Eikthyr, Elder, Bonemass, Moder, Yagluth, Queen, Fader) и Boss для каждого босса без своей строки. Строка босса главнее Boss, а Boss главнее биома. Место, которое ты не указал, остаётся как в игре. Максимум 10 звёзд. Нужна включённая настройка Диапазоны звёзд по биомам. Это серверная настройка.",
                        "El rango de estrellas de cada lugar, escrito como nombre=mínimo-máximo y separado con comas, como Meadows=0-1, Plains=1-4, Eikthyr=1-2. Los nombres son los biomas (Meadows, BlackForest, Swamp, Mountain, Plains, Mistlands, Ashlands, DeepNorth, Ocean), los jefes (Eikthyr, Elder, Bonemass, Moder, Yagluth, Queen, Fader) y Boss para todo jefe sin línea propia. Una línea de jefe gana a Boss, y Boss gana al bioma. Un lugar que omitas queda como lo deja el juego. El máximo es 10 estrellas. Necesita Rangos de estrellas por bioma activado. Es un ajuste del servidor.",
                        "A faixa de estrelas de cada lugar, escrita como nome=mínimo-máximo e separada por vírgulas, como Meadows=0-1, Plains=1-4, Eikthyr=1-2. Os nomes são os biomas (Meadows, BlackForest, Swamp, Mountain, Plains, Mistlands, Ashlands, DeepNorth, Ocean), os chefes (Eikthyr, Elder, Bonemass, Moder, Yagluth, Queen, Fader) e Boss para todo chefe sem linha própria. Uma linha de chefe vence Boss, e Boss vence o bioma. Um lugar que você omitir fica como o jogo deixa. O máximo é 10 estrelas. Precisa de Faixas de estrelas por bioma ligado. Este é um ajuste do servidor.",
                        "L'intervallo di stelle di ogni luogo, scritto come nome=minimo-massimo e separato da virgole, come Meadows=0-1, Plains=1-4, Eikthyr=1-2. I nomi sono i biomi (Meadows, BlackForest, Swamp, Mountain, Plains, Mistlands, Ashlands, DeepNorth, Ocean), i boss (Eikthyr, Elder, Bonemass, Moder, Yagluth, Queen, Fader) e Boss per ogni boss senza una riga propria. La riga di un boss batte Boss, e Boss batte il bioma. Un luogo che ometti resta come lo lascia il gioco. Il massimo è 10 stelle. Serve Intervalli di stelle per bioma attivo. È un'impostazione del server." } };
            // Spawn tables: the texts spell out the file name and the same keys that SpawnUpdate
            // reads, plus the spawntable example, reload and show verbs. Renaming SpawnFile or a
            // key therefore also means changing all four strings.
            yield return new object[] { "Spawn tables",
                new[] { "Таблицы появления", "Tablas de aparición", "Tabelas de surgimento", "Tabelle di comparsa" },
                new[] { "Позволяет серверу менять, какие существа появляются, через файл cysara.qol.spawntable.yml в папке config. Для каждого существа свой блок с enabled, max, interval, chance, group_min, group_max, min_level, max_level, night, day и hunt_player, и меняются только те строки, которые ты написал. Введи в консоли spawntable example, чтобы получить заготовку, spawntable reload после правки и spawntable show, чтобы посмотреть таблицу. Сервер отправляет таблицу всем, поэтому файл другим игрокам не нужен. Это серверная настройка.",
                        "Deja que el servidor cambie qué criaturas aparecen desde un archivo, cysara.qol.spawntable.yml en la carpeta config. Cada criatura tiene un bloque con enabled, max, interval, chance, group_min, group_max, min_level, max_level, night, day y hunt_player, y solo cambian las líneas que escribas. Escribe spawntable example en la consola para crear un archivo de partida, spawntable reload tras editarlo y spawntable show para verlo. El servidor envía la tabla a todos, así que ningún otro jugador necesita el archivo. Es un ajuste del servidor.",
                        "Deixa o servidor mudar quais criaturas surgem a partir de um arquivo, cysara.qol.spawntable.yml na pasta config. Cada criatura tem um bloco com enabled, max, interval, chance, group_min, group_max, min_level, max_level, night, day e hunt_player, e só mudam as linhas que você escrever. Digite spawntable example no console para criar um arquivo inicial, spawntable reload depois de editar e spawntable show para ver. O servidor envia a tabela a todos, então nenhum outro jogador precisa do arquivo. Este é um ajuste do servidor.",
                        "Lascia che il server cambi quali creature compaiono da un file, cysara.qol.spawntable.yml nella cartella config. Ogni creatura ha un blocco con enabled, max, interval, chance, group_min, group_max, min_level, max_level, night, day e hunt_player, e cambiano solo le righe che scrivi. Scrivi spawntable example nella console per avere un file di partenza, spawntable reload dopo la modifica e spawntable show per vederlo. Il server invia la tabella a tutti, quindi nessun altro giocatore ha bisogno del file. È un'impostazione del server." } };
            // Drop tables: the texts spell out the file name and the replace, remove and drops
            // keys with their row keys as DropList reads them, plus the droptable verbs, so they
            // must change together with DropFile or those keys.
            yield return new object[] { "Drop tables",
                new[] { "Таблицы добычи", "Tablas de botín", "Tabelas de saque", "Tabelle di bottino" },
                new[] { "Позволяет серверу менять, что выпадает из существ, через файл cysara.qol.droptable.yml в папке config. Для каждого существа свой блок с replace, remove и списком drops из item, min, max, chance, per_level и one_per_player. Введи в консоли droptable example, чтобы получить заготовку, droptable reload после правки и droptable show, чтобы посмотреть таблицу. Сервер отправляет таблицу всем, поэтому файл другим игрокам не нужен. Это серверная настройка.",
                        "Deja que el servidor cambie lo que sueltan las criaturas desde un archivo, cysara.qol.droptable.yml en la carpeta config. Cada criatura tiene un bloque con replace, remove y una lista drops de item, min, max, chance, per_level y one_per_player. Escribe droptable example en la consola para crear un archivo de partida, droptable reload tras editarlo y droptable show para verlo. El servidor envía la tabla a todos, así que ningún otro jugador necesita el archivo. Es un ajuste del servidor.",
                        "Deixa o servidor mudar o que as criaturas largam a partir de um arquivo, cysara.qol.droptable.yml na pasta config. Cada criatura tem um bloco com replace, remove e uma lista drops de item, min, max, chance, per_level e one_per_player. Digite droptable example no console para criar um arquivo inicial, droptable reload depois de editar e droptable show para ver. O servidor envia a tabela a todos, então nenhum outro jogador precisa do arquivo. Este é um ajuste do servidor.",
                        "Lascia che il server cambi cosa lasciano cadere le creature da un file, cysara.qol.droptable.yml nella cartella config. Ogni creatura ha un blocco con replace, remove e un elenco drops di item, min, max, chance, per_level e one_per_player. Scrivi droptable example nella console per avere un file di partenza, droptable reload dopo la modifica e droptable show per vederlo. Il server invia la tabella a tutti, quindi nessun altro giocatore ha bisogno del file. È un'impostazione del server." } };
            // Spawn table text: the texts describe the synced setting that the server fills from
            // the file, and tell readers to edit the file rather than the setting.
            yield return new object[] { "Spawn table text",
                new[] { "Текст таблицы появления", "Texto de la tabla de aparición", "Texto da tabela de surgimento", "Testo della tabella di comparsa" },
                new[] { "Таблица появления в том виде, как её в последний раз прочитал сервер. Её заполняет сервер и рассылает игрокам. Не правь её, правь файл таблицы появления.",
                        "La tabla de aparición como la leyó el servidor por última vez. La rellena el servidor y la envía a los jugadores. No la edites, edita el archivo de la tabla de aparición.",
                        "A tabela de surgimento como o servidor a leu da última vez. O servidor a preenche e envia aos jogadores. Não a edite, edite o arquivo da tabela de surgimento.",
                        "La tabella di comparsa come l'ha letta il server l'ultima volta. La riempie il server e la invia ai giocatori. Non modificarla, modifica il file della tabella di comparsa." } };
            // Drop table text: the same wording as the spawn entry, for the drop table setting and
            // its file.
            yield return new object[] { "Drop table text",
                new[] { "Текст таблицы добычи", "Texto de la tabla de botín", "Texto da tabela de saque", "Testo della tabella di bottino" },
                new[] { "Таблица добычи в том виде, как её в последний раз прочитал сервер. Её заполняет сервер и рассылает игрокам. Не правь её, правь файл таблицы добычи.",
                        "La tabla de botín como la leyó el servidor por última vez. La rellena el servidor y la envía a los jugadores. No la edites, edita el archivo de la tabla de botín.",
                        "A tabela de saque como o servidor a leu da última vez. O servidor a preenche e envia aos jogadores. Não a edite, edite o arquivo da tabela de saque.",
                        "La tabella di bottino come l'ha letta il server l'ultima volta. La riempie il server e la invia ai giocatori. Non modificarla, modifica il file della tabella di bottino." } };
        }
    }
}
