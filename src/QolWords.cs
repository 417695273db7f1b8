/*
 * The add-on's own words in English, Russian, Spanish, Portuguese and Italian: the names and
 * descriptions of the tree saplings Plant every tree adds, the names of the chest and tree feature
 * groups, and the names and descriptions of the chest rule and tree settings.
 */
namespace CysaRa
{
    /// <summary>
    /// Keeps the add-on's own text as position-indexed tables, and Register feeds it to
    /// Loc.AddRuntime and SettingWords.Add in one pass. Every column must sit where the loops
    /// expect it. A Trees row has 11 entries, a Groups row has 6 and a Settings row has 9. A row
    /// that is shorter than that throws IndexOutOfRangeException during Register, and the rows
    /// after it are not registered.
    /// </summary>
    internal static class QolWords
    {
        /// Token key, then for English, Russian, Spanish, Portuguese and Italian in turn the sapling's
        /// name and the tree it grows into.
        private static readonly string[][] Trees =
        {
            new[] { "qolt_beech", "Beech sapling", "a beech", "Саженец бука", "бук", "Brote de haya", "una haya", "Muda de faia", "uma faia", "Alberello di faggio", "un faggio" },
            new[] { "qolt_birch", "Birch sapling", "a birch", "Саженец берёзы", "берёза", "Brote de abedul", "un abedul", "Muda de bétula", "uma bétula", "Alberello di betulla", "una betulla" },
            new[] { "qolt_oak", "Oak sapling", "an oak", "Саженец дуба", "дуб", "Brote de roble", "un roble", "Muda de carvalho", "um carvalho", "Alberello di quercia", "una quercia" },
            new[] { "qolt_pine", "Pine sapling", "a pine", "Саженец сосны", "сосна", "Brote de pino", "un pino", "Muda de pinheiro", "um pinheiro", "Alberello di pino", "un pino" },
            new[] { "qolt_fir", "Fir sapling", "a fir", "Саженец ели", "ель", "Brote de abeto", "un abeto", "Muda de abeto", "um abeto", "Alberello di abete", "un abete" },
            new[] { "qolt_frostfir", "Frost fir sapling", "a frost fir", "Саженец морозной ели", "морозная ель", "Brote de abeto helado", "un abeto helado", "Muda de abeto gélido", "um abeto gélido", "Alberello di abete del gelo", "un abete del gelo" },
            new[] { "qolt_swamp", "Swamp tree sapling", "a swamp tree", "Саженец болотного дерева", "болотное дерево", "Brote de árbol del pantano", "un árbol del pantano", "Muda de árvore do pântano", "uma árvore do pântano", "Alberello di albero della palude", "un albero della palude" },
            new[] { "qolt_yggashoot", "Yggdrasil shoot sapling", "a Yggdrasil shoot", "Саженец побега Иггдрасиля", "побег Иггдрасиля", "Brote de retoño de Yggdrasil", "un retoño de Yggdrasil", "Muda de broto de Yggdrasil", "um broto de Yggdrasil", "Alberello di germoglio di Yggdrasil", "un germoglio di Yggdrasil" },
        };

        /// The sapling's description, with {0} for the tree it grows into, by language.
        private static readonly string[] SaplingText =
        {
            "Plant it with the cultivator on any ground, in any biome, and it grows into {0}.",
            "Сажается культиватором на любой земле и в любом биоме, и из него вырастает {0}.",
            "Se planta con el cultivador en cualquier suelo y bioma, y crece hasta ser {0}.",
            "Plante com o cultivador em qualquer solo e bioma, e ela cresce até virar {0}.",
            "Si pianta con il coltivatore su qualsiasi terreno e bioma, e diventa {0}.",
        };

        /// Token key, then English, Russian, Spanish, Portuguese and Italian.
        private static readonly string[][] Groups =
        {
            new[] { "fgrp_craft_chest_rules", "Crafting chest rules", "Правила сундуков для крафта", "Reglas de cofres para fabricar", "Regras de baús para criação", "Regole dei bauli per creare" },
            new[] { "fgrp_chest_store_rules", "Chest store rules", "Правила хранения в сундуках", "Reglas de guardado en cofres", "Regras de guardar em baús", "Regole di deposito nei bauli" },
            new[] { "fgrp_plant_every_tree", "Plant every tree", "Сажать любые деревья", "Plantar todos los árboles", "Plantar todas as árvores", "Pianta ogni albero" },
        };

        /// <summary>
        /// The order here must match the column pairs in Settings. Entry l goes with setting[1 + l
        /// * 2] and setting[2 + l * 2]. English is not in this list, so Settings rows carry no
        /// English text other than their key. Trees, Groups and SaplingText have their own fixed
        /// five-language layout and do not read this array.
        /// </summary>
        private static readonly string[] Languages = { "Russian", "Spanish", "Portuguese_Brazilian", "Italian" };

        /// Setting key, then a name and a description for each of Languages in turn.
        private static readonly string[][] Settings =
        {
            new[] { "Crafting chest rules",
                "Правила сундуков для крафта", "Списки сундуков ниже учитываются, когда крафт из ближних сундуков строит, создаёт и чинит. Выключено: списки не действуют. Серверная настройка.",
                "Reglas de cofres para fabricar", "Las listas de cofres de abajo cuentan cuando fabricar desde cofres cercanos construye, fabrica y repara. Apagado las ignora. Es un ajuste del servidor.",
                "Regras de baús para criação", "As listas de baús abaixo contam quando criar a partir de baús próximos constrói, cria e conserta. Desligado as ignora. Este é um ajuste do servidor.",
                "Regole dei bauli per creare", "Gli elenchi di bauli qui sotto contano quando creare dai bauli vicini costruisce, crea e ripara. Spento li ignora. È un'impostazione del server." },
            new[] { "Crafting skips these chests",
                "Крафт пропускает эти сундуки", "Сундуки, которые крафт из ближних сундуков не трогает, через запятую: по имени, как их показывает игра, или по префабу. Звёздочка заменяет любой текст. Серверная настройка.",
                "Fabricar omite estos cofres", "Cofres que fabricar desde cofres cercanos deja en paz, separados por comas: por su nombre, como los muestra el juego o por prefab. Un asterisco vale por cualquier texto. Es un ajuste del servidor.",
                "Criação ignora estes baús", "Baús que criar a partir de baús próximos deixa em paz, separados por vírgulas: pelo nome, como o jogo mostra ou pelo prefab. Um asterisco vale por qualquer texto. Este é um ajuste do servidor.",
                "Creare salta questi bauli", "Bauli che creare dai bauli vicini lascia stare, separati da virgole: per nome, come li mostra il gioco o per prefab. Un asterisco vale per qualsiasi testo. È un'impostazione del server." },
            new[] { "Crafting only uses these chests",
                "Крафт берёт только из этих сундуков", "Если список не пуст, крафт из ближних сундуков берёт только из названных здесь сундуков. Сундук из обоих списков пропускается. Серверная настройка.",
                "Fabricar solo usa estos cofres", "Si no está vacío, fabricar desde cofres cercanos solo toma de los cofres escritos aquí. Un cofre en ambas listas se omite. Es un ajuste del servidor.",
                "Criação só usa estes baús", "Se não estiver vazio, criar a partir de baús próximos só pega dos baús escritos aqui. Um baú nas duas listas é ignorado. Este é um ajuste do servidor.",
                "Creare usa solo questi bauli", "Se non è vuoto, creare dai bauli vicini prende solo dai bauli scritti qui. Un baule in entrambi gli elenchi viene saltato. È un'impostazione del server." },
            new[] { "Crafting chest items",
                "Предметы сундуков для крафта", "Что отдельные сундуки дают крафту: сундук, двоеточие и предметы через запятую, сундуки через точку с запятой. Знак ! перед предметом запрещает его. Серверная настройка.",
                "Objetos de cofres para fabricar", "Lo que cada cofre da a la fabricación: un cofre, dos puntos y sus objetos con comas, y los cofres separados por punto y coma. Un ! delante prohíbe ese objeto. Es un ajuste del servidor.",
                "Itens de baús para criação", "O que cada baú dá à criação: um baú, dois pontos e seus itens com vírgulas, e os baús separados por ponto e vírgula. Um ! na frente proíbe esse item. Este é um ajuste do servidor.",
                "Oggetti dei bauli per creare", "Cosa dà ogni baule alla creazione: un baule, i due punti e i suoi oggetti con virgole, e i bauli separati da punto e virgola. Un ! davanti vieta quell'oggetto. È un'impostazione del server." },
            new[] { "Chest store rules",
                "Правила хранения в сундуках", "Два списка ниже учитываются, когда сундук сам принимает вещи, так что сундук для дерева берёт только дерево. Выключено: списки не действуют. Серверная настройка.",
                "Reglas de guardado en cofres", "Las dos listas de abajo cuentan cuando un cofre recoge cosas por sí solo, así el cofre de madera solo toma madera. Apagado las ignora. Es un ajuste del servidor.",
                "Regras de guardar em baús", "As duas listas abaixo contam quando um baú recolhe coisas sozinho, assim o baú de madeira só pega madeira. Desligado as ignora. Este é um ajuste do servidor.",
                "Regole di deposito nei bauli", "I due elenchi qui sotto contano quando un baule prende cose da solo, così il baule del legno prende solo legno. Spento li ignora. È un'impostazione del server." },
            new[] { "Chests take from the ground",
                "Сундуки берут с земли", "Что сундук подбирает с земли, в том же виде, что предметы сундуков для крафта. Нужны сбор предметов с земли и правила хранения. Серверная настройка.",
                "Los cofres toman del suelo", "Lo que un cofre recoge del suelo, escrito como los objetos de cofres para fabricar. Necesita que los cofres recojan del suelo y las reglas de guardado. Es un ajuste del servidor.",
                "Baús pegam do chão", "O que um baú recolhe do chão, escrito como os itens de baús para criação. Precisa dos baús recolhendo do chão e das regras de guardar. Este é um ajuste do servidor.",
                "I bauli prendono da terra", "Cosa raccoglie un baule da terra, scritto come gli oggetti dei bauli per creare. Servono la raccolta da terra e le regole di deposito. È un'impostazione del server." },
            new[] { "Chests take from your pockets",
                "Сундуки берут из карманов", "Что сундук принимает из ваших карманов при быстрой укладке, в том же виде, что предметы сундуков для крафта. Руками класть можно всегда. Серверная настройка.",
                "Los cofres toman de tus bolsillos", "Lo que un cofre toma de tus bolsillos al guardar rápido, escrito como los objetos de cofres para fabricar. Guardar a mano siempre funciona. Es un ajuste del servidor.",
                "Baús pegam dos seus bolsos", "O que um baú pega dos seus bolsos ao guardar rápido, escrito como os itens de baús para criação. Guardar à mão sempre funciona. Este é um ajuste do servidor.",
                "I bauli prendono dalle tasche", "Cosa prende un baule dalle tue tasche col deposito rapido, scritto come gli oggetti dei bauli per creare. Mettere a mano funziona sempre. È un'impostazione del server." },
            new[] { "Plant every tree",
                "Сажать любые деревья", "Любое дерево игры можно посадить культиватором в любом биоме, за семена, которые роняет само дерево.",
                "Plantar todos los árboles", "Cualquier árbol del juego se puede plantar con el cultivador en cualquier bioma, pagando con la semilla que suelta su propio árbol.",
                "Plantar todas as árvores", "Qualquer árvore do jogo pode ser plantada com o cultivador em qualquer bioma, paga com a semente que a própria árvore solta.",
                "Pianta ogni albero", "Ogni albero del gioco si pianta con il coltivatore in qualsiasi bioma, pagando con il seme del suo albero." },
        };

        /// <summary>
        /// Registers the strings in three independent passes: sapling tokens, then feature-group
        /// tokens, then setting names and descriptions. Only the first pass builds any text. It
        /// fills SaplingText with each tree's phrase. The other two passes hand the stored strings
        /// over unchanged.
        /// </summary>
        internal static void Register()
        {
            // Each tree gives two tokens, one built from its key plus "_name" and one from its key
            // plus "_desc". Both hold five strings in the order English, Russian, Spanish,
            // Portuguese, Italian.
            foreach (string[] tree in Trees)
            {
                // Five slots, one per language, sized to match SaplingText and the five
                // name/phrase pairs in each Trees row. The size is fixed here and is not taken
                // from Languages.Length, which counts only four.
                var names = new string[5];
                var texts = new string[5];
                // l runs over the same five languages that index SaplingText. So the sapling text
                // for a language is always paired with that language's tree phrase.
                for (int l = 0; l < 5; l++)
                {
                    // Names sit at the odd columns 1, 3, 5, 7 and 9. Tree phrases sit right after
                    // them, at columns 2 to 10. For qolt_oak with l = 2 (Spanish), this line takes
                    // tree[5], "Brote de roble". The next line takes tree[6], "un roble".
                    names[l] = tree[1 + l * 2];
                    // The tree phrase fills {0}, and each row supplies its own article. That is
                    // how English gets "a"/"an" and Italian gets "un"/"una" with no grammar in the
                    // code. Traced for English oak: "Plant it with the cultivator on any ground,
                    // in any biome, and it grows into an oak."
                    texts[l] = string.Format(SaplingText[l], tree[2 + l * 2]);
                }
                // For qolt_frostfir this registers qolt_frostfir_name with "Frost fir sapling"
                // first, followed by the Russian, Spanish, Portuguese and Italian names in that
                // order.
                Loc.AddRuntime(tree[0] + "_name", names[0], names[1], names[2], names[3], names[4]);
                // The description token reuses the tree's key with "_desc". Its five texts come
                // from the loop above, so they follow the same language order as the name token.
                Loc.AddRuntime(tree[0] + "_desc", texts[0], texts[1], texts[2], texts[3], texts[4]);
            }
            // A group row is already in the order Loc.AddRuntime takes it: the token key at index
            // 0, then English at 1 through Italian at 5. No formatting is done, so each row is
            // passed column by column as it stands.
            foreach (string[] group in Groups) Loc.AddRuntime(group[0], group[1], group[2], group[3], group[4], group[5]);
            // For every setting, one call is made per language in Languages, and the key at
            // setting[0] is passed unchanged each time. For "Plant every tree" with l = 3
            // (Italian), the calls receive setting[7] "Pianta ogni albero" and setting[8], its
            // Italian description. A fifth language would need another name/description pair in
            // every row.
            foreach (string[] setting in Settings)
                for (int l = 0; l < Languages.Length; l++)
                    SettingWords.Add(Languages[l], setting[0], setting[1 + l * 2], setting[2 + l * 2]);
        }
    }
}
