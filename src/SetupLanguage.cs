/*
 * Translates the setup program's Russian interface text into one of five languages at run time.
 * Each Russian string keys a row of five translations. The order of each row matches the language
 * codes listed in Column. The column comes from Preference when it is set and from the UI culture
 * otherwise, and T returns the matching cell, or the input unchanged when no row exists. Apply
 * walks a WPF logical tree from a given element and passes each TextBlock's text and each
 * ContentControl's string content through T. A translated string is generally no longer a key, so
 * Preference has to be settled before T or Apply runs on a tree.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Windows;
using System.Windows.Controls;

/// <summary>
/// Holds no instance state: the only values shared between calls are the culture code, the table
/// and Preference. The Russian column repeats the key, so with a Russian UI a translated lookup
/// returns a string equal to its key, and translating the same text again in that column gives the
/// same result.
/// </summary>
internal static class SetupLanguage
{
    /// <summary>
    /// Read once, when the type initializes, so a later change to CurrentUICulture in the same
    /// process never reaches the lookup; Preference is the only override. A two-letter name drops
    /// the region, so pt-BR and pt-PT both map to "pt" and share the column 3 wording, and es-MX
    /// gets the same column 4 text as es-ES.
    /// </summary>
    private static readonly string Code = CultureInfo.CurrentUICulture.TwoLetterISOLanguageName;

    // Only the supported launcher languages are used. Any other system language falls back
    // to English.
    private static int Column
    {
        // Recomputed on every read: the code array is rebuilt and searched each time. A change to
        // Preference therefore affects the very next call to T, with no cached index to reset.
        get
        {
            // Position in this array is the column index in every row of Text: en 0, ru 1, uk 2,
            // pt 3, es 4. Reordering these codes without reordering every row would show one
            // language's text under another's code. Adding a code here means every row needs a
            // matching extra string, or T throws once that code is selected.
            var supported = new[] { "en", "ru", "uk", "pt", "es" };
            // Array.IndexOf compares with ordinary string equality, which is exact and
            // case-sensitive, so a Preference of "RU" or "ru-RU" is not found and gives -1. A
            // non-null Preference replaces the culture code outright: Preference "de" on a Russian
            // system yields -1 and then English, not Russian. This getter returns the -1 as is;
            // the clamp to column 0 happens in T.
            return Array.IndexOf(supported, Preference ?? Code);
        }
    }

    /// <summary>
    /// Null means no override, so the UI culture decides. It is a plain mutable field, read again
    /// on every lookup. Text already passed through Apply is not translated back: after an English
    /// pass, "Install Ralmeto" is not a key, so switching Preference to "ru" and calling Apply
    /// again leaves that text in English.
    /// </summary>
    internal static string Preference;

    /// <summary>
    /// Keys are compared ordinally and exactly, including trailing spaces and the "·" separator. So
    /// "Скачиваем Ralmeto", "Скачиваем Ralmeto " and "Скачиваем Ralmeto · " are three separate
    /// entries. A key added twice makes this initializer throw ArgumentException, which surfaces as
    /// TypeInitializationException on the first use of SetupLanguage. Every array needs all five
    /// strings; a shorter one throws IndexOutOfRangeException in T once that column is selected.
    /// Entries that end in a space or separator keep it in every column, so text joined after the
    /// translation still reads correctly. Entries with {0} keep the placeholder in every column, so
    /// the result still works as a format string.
    /// </summary>
    private static readonly Dictionary<string, string[]> Text =
        new Dictionary<string, string[]>
        {
            { "Установка Ralmeto", new [] { "Install Ralmeto", "Установка Ralmeto", "Встановлення Ralmeto", "Instalar o Ralmeto", "Instalar Ralmeto" } },
            { "Выбери, где будет установлен лаунчер.", new [] { "Choose where to install the launcher.", "Выбери, где будет установлен лаунчер.", "Обери, куди встановити лаунчер.", "Escolhe onde instalar o launcher.", "Elige dónde instalar el lanzador." } },
            { "Папка установки", new [] { "Installation folder", "Папка установки", "Папка встановлення", "Pasta de instalação", "Carpeta de instalación" } },
            { "Обзор", new [] { "Browse", "Обзор", "Огляд", "Procurar", "Examinar" } },
            { "Ralmeto и компоненты займут около 40 МБ", new [] { "Ralmeto and its components use about 40 MB", "Ralmeto и компоненты займут около 40 МБ", "Ralmeto і компоненти займуть близько 40 МБ", "O Ralmeto e os componentes ocupam cerca de 40 MB", "Ralmeto y sus componentes ocupan unos 40 MB" } },
            { "Проверяем…", new [] { "Checking…", "Проверяем…", "Перевіряємо…", "A verificar…", "Comprobando…" } },
            { "Java установится вместе с выбранной версией Minecraft", new [] { "Java is installed with the selected Minecraft version", "Java установится вместе с выбранной версией Minecraft", "Java встановиться разом з обраною версією Minecraft", "O Java é instalado com a versão selecionada do Minecraft", "Java se instala con la versión seleccionada de Minecraft" } },
            { "Создать ярлык на рабочем столе", new [] { "Create a desktop shortcut", "Создать ярлык на рабочем столе", "Створити ярлик на робочому столі", "Criar atalho no ambiente de trabalho", "Crear acceso directo en el escritorio" } },
            { "Удалить Minecraft и все данные", new [] { "Remove Minecraft and all data", "Удалить Minecraft и все данные", "Видалити Minecraft і всі дані", "Remover o Minecraft e todos os dados", "Eliminar Minecraft y todos los datos" } },
            { "Устанавливаем Ralmeto", new [] { "Installing Ralmeto", "Устанавливаем Ralmeto", "Встановлюємо Ralmeto", "A instalar o Ralmeto", "Instalando Ralmeto" } },
            { "Подготавливаем файлы", new [] { "Preparing files", "Подготавливаем файлы", "Готуємо файли", "A preparar os ficheiros", "Preparando archivos" } },
            { "Оставь это окно открытым", new [] { "Keep this window open", "Оставь это окно открытым", "Залиш це вікно відкритим", "Mantém esta janela aberta", "Mantén esta ventana abierta" } },
            { "Всё на месте", new [] { "All set", "Всё на месте", "Усе готово", "Tudo pronto", "Todo listo" } },
            { "Ralmeto готов к запуску.", new [] { "Ralmeto is ready to launch.", "Ralmeto готов к запуску.", "Ralmeto готовий до запуску.", "O Ralmeto está pronto a abrir.", "Ralmeto está listo para iniciarse." } },
            { "Запустить Ralmeto", new [] { "Launch Ralmeto", "Запустить Ralmeto", "Запустити Ralmeto", "Abrir o Ralmeto", "Iniciar Ralmeto" } },
            { "Для текущего пользователя", new [] { "For the current user", "Для текущего пользователя", "Для поточного користувача", "Para o utilizador atual", "Para el usuario actual" } },
            { "Установить", new [] { "Install", "Установить", "Встановити", "Instalar", "Instalar" } },
            { "Уже установлен", new [] { "Already installed", "Уже установлен", "Уже встановлено", "Já instalado", "Ya instalado" } },
            { "Установим сами", new [] { "Installed automatically", "Установим сами", "Встановимо автоматично", "Instalação automática", "Instalación automática" } },
            { "Папка для Ralmeto", new [] { "Ralmeto folder", "Папка для Ralmeto", "Папка для Ralmeto", "Pasta do Ralmeto", "Carpeta de Ralmeto" } },
            { "Удаление Ralmeto", new [] { "Uninstall Ralmeto", "Удаление Ralmeto", "Видалення Ralmeto", "Desinstalar o Ralmeto", "Desinstalar Ralmeto" } },
            { "Лаунчер можно установить снова в любой момент.", new [] { "You can reinstall the launcher at any time.", "Лаунчер можно установить снова в любой момент.", "Лаунчер можна встановити знову будь-коли.", "Podes reinstalar o launcher a qualquer momento.", "Puedes reinstalar el lanzador en cualquier momento." } },
            { "Minecraft и личные данные сохранятся", new [] { "Minecraft and personal data will be kept", "Minecraft и личные данные сохранятся", "Minecraft і особисті дані збережуться", "O Minecraft e os dados pessoais serão mantidos", "Se conservarán Minecraft y los datos personales" } },
            { "Minecraft и личные данные будут удалены", new [] { "Minecraft and personal data will be removed", "Minecraft и личные данные будут удалены", "Minecraft і особисті дані буде видалено", "O Minecraft e os dados pessoais serão removidos", "Se eliminarán Minecraft y los datos personales" } },
            { "Удалить", new [] { "Uninstall", "Удалить", "Видалити", "Desinstalar", "Desinstalar" } },
            { "Подождите", new [] { "Please wait", "Подождите", "Зачекай", "Aguarda", "Espera" } },
            { "Удаляем Ralmeto", new [] { "Uninstalling Ralmeto", "Удаляем Ralmeto", "Видаляємо Ralmeto", "A desinstalar o Ralmeto", "Desinstalando Ralmeto" } },
            { "Готово", new [] { "Done", "Готово", "Готово", "Concluído", "Listo" } },
            { "Закрыть", new [] { "Close", "Закрыть", "Закрити", "Fechar", "Cerrar" } },
            { "Увидимся в игре", new [] { "See you in game", "Увидимся в игре", "До зустрічі в грі", "Até ao jogo", "Nos vemos en el juego" } },
            { "Миры и профили сохранены", new [] { "Worlds and profiles were kept", "Миры и профили сохранены", "Світи й профілі збережено", "Os mundos e perfis foram mantidos", "Se conservaron los mundos y los perfiles" } },
            { "Данные удалены", new [] { "Data removed", "Данные удалены", "Дані видалено", "Dados removidos", "Datos eliminados" } },
            { "До встречи", new [] { "See you", "До встречи", "До зустрічі", "Até à próxima", "Hasta pronto" } },
            { "Распаковываем лаунчер", new [] { "Extracting the launcher", "Распаковываем лаунчер", "Розпаковуємо лаунчер", "A extrair o launcher", "Extrayendo el lanzador" } },
            { "Проверяем компоненты", new [] { "Checking components", "Проверяем компоненты", "Перевіряємо компоненти", "A verificar os componentes", "Comprobando componentes" } },
            { "Подготавливаем лаунчер", new [] { "Preparing the launcher", "Подготавливаем лаунчер", "Готуємо лаунчер", "A preparar o launcher", "Preparando el lanzador" } },
            { "Проверенная версия Ralmeto готова", new [] { "Verified Ralmeto version is ready", "Проверенная версия Ralmeto готова", "Перевірена версія Ralmeto готова", "A versão verificada do Ralmeto está pronta", "La versión verificada de Ralmeto está lista" } },
            { "Сохраняем версию ", new [] { "Saving version ", "Сохраняем версию ", "Зберігаємо версію ", "A guardar a versão ", "Guardando la versión " } },
            { "Добавляем компоненты Ralmeto", new [] { "Adding Ralmeto components", "Добавляем компоненты Ralmeto", "Додаємо компоненти Ralmeto", "A adicionar componentes do Ralmeto", "Añadiendo componentes de Ralmeto" } },
            { "Создаём ярлыки", new [] { "Creating shortcuts", "Создаём ярлыки", "Створюємо ярлики", "A criar atalhos", "Creando accesos directos" } },
            { "Проверяем последнюю версию Ralmeto", new [] { "Checking the latest Ralmeto version", "Проверяем последнюю версию Ralmeto", "Перевіряємо останню версію Ralmeto", "A verificar a versão mais recente do Ralmeto", "Comprobando la última versión de Ralmeto" } },
            { "Скачиваем Ralmeto ", new [] { "Downloading Ralmeto ", "Скачиваем Ralmeto ", "Завантажуємо Ralmeto ", "A descarregar o Ralmeto ", "Descargando Ralmeto " } },
            { "Скачиваем Ralmeto · ", new [] { "Downloading Ralmeto · ", "Скачиваем Ralmeto · ", "Завантажуємо Ralmeto · ", "A descarregar o Ralmeto · ", "Descargando Ralmeto · " } },
            { " МБ", new [] { " MB", " МБ", " МБ", " MB", " MB" } },
            { "Проверяем подпись и целостность Ralmeto", new [] { "Verifying the Ralmeto download", "Проверяем подпись и целостность Ralmeto", "Перевіряємо підпис і цілісність Ralmeto", "A verificar a transferência do Ralmeto", "Verificando la descarga de Ralmeto" } },
            { "Нет соединения, используем версию из установщика", new [] { "Offline. Using the bundled version.", "Нет соединения, используем версию из установщика", "Немає з’єднання. Використовуємо версію з інсталятора.", "Sem ligação. A usar a versão incluída.", "Sin conexión. Se usará la versión incluida." } },
            { "Загружаем Microsoft WebView2", new [] { "Downloading Microsoft WebView2", "Загружаем Microsoft WebView2", "Завантажуємо Microsoft WebView2", "A descarregar o Microsoft WebView2", "Descargando Microsoft WebView2" } },
            { "Удаляем лаунчер", new [] { "Removing the launcher", "Удаляем лаунчер", "Видаляємо лаунчер", "A remover o launcher", "Eliminando el lanzador" } },
            { "Удаляем Minecraft и личные данные", new [] { "Removing Minecraft and personal data", "Удаляем Minecraft и личные данные", "Видаляємо Minecraft і особисті дані", "A remover o Minecraft e os dados pessoais", "Eliminando Minecraft y los datos personales" } },
            { "Сохраняем твои миры и профили", new [] { "Keeping your worlds and profiles", "Сохраняем твои миры и профили", "Зберігаємо твої світи й профілі", "A manter os teus mundos e perfis", "Conservando tus mundos y perfiles" } },
            { "Minecraft и выбранные данные удалены", new [] { "Minecraft and selected data were removed", "Minecraft и выбранные данные удалены", "Minecraft і вибрані дані видалено", "O Minecraft e os dados selecionados foram removidos", "Se eliminaron Minecraft y los datos seleccionados" } },
            { "Ralmeto, Minecraft и все выбранные данные удалены.", new [] { "Ralmeto, Minecraft and all selected data were removed.", "Ralmeto, Minecraft и все выбранные данные удалены.", "Ralmeto, Minecraft і всі вибрані дані видалено.", "O Ralmeto, o Minecraft e todos os dados selecionados foram removidos.", "Se eliminaron Ralmeto, Minecraft y todos los datos seleccionados." } },
            { "Ralmeto удалён. Minecraft и профили сохранены.", new [] { "Ralmeto was removed. Minecraft and profiles were kept.", "Ralmeto удалён. Minecraft и профили сохранены.", "Ralmeto видалено. Minecraft і профілі збережено.", "O Ralmeto foi removido. O Minecraft e os perfis foram mantidos.", "Se eliminó Ralmeto. Se conservaron Minecraft y los perfiles." } },
            { "Удалить все данные Ralmeto", new [] { "Remove all Ralmeto data", "Удалить все данные Ralmeto", "Видалити всі дані Ralmeto", "Remover todos os dados do Ralmeto", "Eliminar todos los datos de Ralmeto" } },
            { "Продолжить?", new [] { "Continue?", "Продолжить?", "Продовжити?", "Continuar?", "¿Continuar?" } },
            { "Будут безвозвратно удалены Minecraft, миры, моды, аккаунты и настройки из этих папок:", new [] { "Minecraft, worlds, mods, accounts and settings will be permanently removed from these folders:", "Будут безвозвратно удалены Minecraft, миры, моды, аккаунты и настройки из этих папок:", "Minecraft, світи, моди, акаунти й налаштування буде остаточно видалено з цих папок:", "O Minecraft, os mundos, mods, contas e definições serão removidos permanentemente destas pastas:", "Se eliminarán permanentemente Minecraft, mundos, mods, cuentas y ajustes de estas carpetas:" } },
            { "Удалятся миры, моды, аккаунты, настройки и файлы игры из папок данных Ralmeto и выбранной папки Minecraft.", new [] { "Worlds, mods, accounts, settings and game files will be removed from the Ralmeto data folders and the selected Minecraft folder.", "Удалятся миры, моды, аккаунты, настройки и файлы игры из папок данных Ralmeto и выбранной папки Minecraft.", "Світи, моди, акаунти, налаштування та ігрові файли буде видалено з папок даних Ralmeto і вибраної папки Minecraft.", "Os mundos, mods, contas, definições e ficheiros do jogo serão removidos das pastas de dados do Ralmeto e da pasta do Minecraft selecionada.", "Se eliminarán mundos, mods, cuentas, ajustes y archivos del juego de las carpetas de datos de Ralmeto y de la carpeta de Minecraft seleccionada." } },
            { "Версия программы удаления не совпадает с установленной.", new [] { "The uninstaller version does not match the installed version.", "Версия программы удаления не совпадает с установленной.", "Версія деінсталятора не відповідає встановленій.", "A versão do desinstalador não corresponde à versão instalada.", "La versión del desinstalador no coincide con la instalada." } },
            { "Не найден компонент установщика: ", new [] { "Installer component missing: ", "Не найден компонент установщика: ", "Компонент інсталятора не знайдено: ", "Falta um componente do instalador: ", "Falta un componente del instalador: " } },
            { "Выбери папку для установки.", new [] { "Choose an installation folder.", "Выбери папку для установки.", "Обери папку для встановлення.", "Escolhe uma pasta de instalação.", "Elige una carpeta de instalación." } },
            { "Выбери отдельную папку для Ralmeto.", new [] { "Choose a dedicated folder for Ralmeto.", "Выбери отдельную папку для Ralmeto.", "Обери окрему папку для Ralmeto.", "Escolhe uma pasta própria para o Ralmeto.", "Elige una carpeta exclusiva para Ralmeto." } },
            { "Выбери папку на локальном диске.", new [] { "Choose a folder on a local drive.", "Выбери папку на локальном диске.", "Обери папку на локальному диску.", "Escolhe uma pasta numa unidade local.", "Elige una carpeta en una unidad local." } },
            { "Для этой сборки нужна 64-битная Windows 10 или 11.", new [] { "This build requires 64-bit Windows 10 or 11.", "Для этой сборки нужна 64-битная Windows 10 или 11.", "Для цієї збірки потрібна 64-бітна Windows 10 або 11.", "Esta versão requer Windows 10 ou 11 de 64 bits.", "Esta versión requiere Windows 10 u 11 de 64 bits." } },
            { "В этой папке уже есть файлы с такими именами. Выбери другую папку для Ralmeto.", new [] { "This folder already contains files with the same names. Choose a different folder for Ralmeto.", "В этой папке уже есть файлы с такими именами. Выбери другую папку для Ralmeto.", "У цій папці вже є файли з такими іменами. Обери іншу папку для Ralmeto.", "Esta pasta já contém ficheiros com os mesmos nomes. Escolhe outra pasta para o Ralmeto.", "Esta carpeta ya contiene archivos con esos nombres. Elige otra carpeta para Ralmeto." } },
            { "Нет доступа к папке. Выбери другую, например ", new [] { "Cannot access this folder. Choose another folder, such as ", "Нет доступа к папке. Выбери другую, например ", "Немає доступу до папки. Обери іншу, наприклад ", "Não é possível aceder a esta pasta. Escolhe outra, por exemplo ", "No se puede acceder a la carpeta. Elige otra, por ejemplo " } },
            { "Установщик повреждён. Скопируй его заново.", new [] { "The installer is corrupted. Get a fresh copy.", "Установщик повреждён. Скопируй его заново.", "Інсталятор пошкоджено. Отримай нову копію.", "O instalador está danificado. Obtém uma nova cópia.", "El instalador está dañado. Obtén una copia nueva." } },
            { "Манифест обновления слишком большой.", new [] { "The update manifest is too large.", "Манифест обновления слишком большой.", "Маніфест оновлення завеликий.", "O manifesto da atualização é demasiado grande.", "El manifiesto de actualización es demasiado grande." } },
            { "Манифест Ralmeto содержит недопустимую версию.", new [] { "The Ralmeto manifest contains an invalid version.", "Манифест Ralmeto содержит недопустимую версию.", "Маніфест Ralmeto містить неприпустиму версію.", "O manifesto do Ralmeto contém uma versão inválida.", "El manifiesto de Ralmeto contiene una versión no válida." } },
            { "Размер скачанной версии Ralmeto не совпадает с манифестом.", new [] { "The downloaded file size does not match the Ralmeto manifest.", "Размер скачанной версии Ralmeto не совпадает с манифестом.", "Розмір завантаженого файлу не відповідає маніфесту Ralmeto.", "O tamanho do ficheiro descarregado não corresponde ao manifesto do Ralmeto.", "El tamaño del archivo descargado no coincide con el manifiesto de Ralmeto." } },
            { "Не удалось проверить подпись новой версии Ralmeto.", new [] { "Could not verify the signature of the new Ralmeto version.", "Не удалось проверить подпись новой версии Ralmeto.", "Не вдалося перевірити підпис нової версії Ralmeto.", "Não foi possível verificar a assinatura da nova versão do Ralmeto.", "No se pudo verificar la firma de la nueva versión de Ralmeto." } },
            { "Новая версия Ralmeto не прошла проверку подписи и целостности.", new [] { "The new Ralmeto version failed signature and integrity verification.", "Новая версия Ralmeto не прошла проверку подписи и целостности.", "Нова версія Ralmeto не пройшла перевірку підпису й цілісності.", "A nova versão do Ralmeto falhou a verificação da assinatura e integridade.", "La nueva versión de Ralmeto no superó la comprobación de firma e integridad." } },
            { "Компонент Microsoft WebView2 повреждён.", new [] { "The Microsoft WebView2 component is corrupted.", "Компонент Microsoft WebView2 повреждён.", "Компонент Microsoft WebView2 пошкоджено.", "O componente Microsoft WebView2 está danificado.", "El componente Microsoft WebView2 está dañado." } },
            { "Microsoft WebView2 ещё устанавливается. Подожди и запусти установщик снова.", new [] { "Microsoft WebView2 is still installing. Wait and run the installer again.", "Microsoft WebView2 ещё устанавливается. Подожди и запусти установщик снова.", "Microsoft WebView2 ще встановлюється. Зачекай і запусти інсталятор знову.", "O Microsoft WebView2 ainda está a ser instalado. Aguarda e volta a executar o instalador.", "Microsoft WebView2 sigue instalándose. Espera y vuelve a ejecutar el instalador." } },
            { "Не удалось обновить файл. Закрой Ralmeto и повтори установку.", new [] { "Could not update the file. Close Ralmeto and try again.", "Не удалось обновить файл. Закрой Ralmeto и повтори установку.", "Не вдалося оновити файл. Закрий Ralmeto і повтори встановлення.", "Não foi possível atualizar o ficheiro. Fecha o Ralmeto e tenta novamente.", "No se pudo actualizar el archivo. Cierra Ralmeto e inténtalo de nuevo." } },
            { "Не найден установленный Ralmeto.", new [] { "Could not find an installed copy of Ralmeto.", "Не найден установленный Ralmeto.", "Не знайдено встановлений Ralmeto.", "Não foi possível encontrar o Ralmeto instalado.", "No se encontró una instalación de Ralmeto." } },
            { "Некорректная папка Ralmeto.", new [] { "Invalid Ralmeto folder.", "Некорректная папка Ralmeto.", "Неприпустима папка Ralmeto.", "Pasta do Ralmeto inválida.", "Carpeta de Ralmeto no válida." } },
            { "Сетевая папка игры не может быть удалена этим установщиком.", new [] { "This uninstaller cannot remove a game folder on a network drive.", "Сетевая папка игры не может быть удалена этим установщиком.", "Цей деінсталятор не може видалити папку гри на мережевому диску.", "Este desinstalador não pode remover uma pasta do jogo numa unidade de rede.", "Este desinstalador no puede eliminar una carpeta del juego en una unidad de red." } },
            { "Не удалось безопасно прочитать папку Minecraft из настроек Ralmeto.", new [] { "Could not safely read the Minecraft folder from Ralmeto settings.", "Не удалось безопасно прочитать папку Minecraft из настроек Ralmeto.", "Не вдалося безпечно прочитати папку Minecraft з налаштувань Ralmeto.", "Não foi possível ler a pasta do Minecraft em segurança nas definições do Ralmeto.", "No se pudo leer de forma segura la carpeta de Minecraft en los ajustes de Ralmeto." } },
            { "Настройки указывают на слишком широкую папку. Данные не удалены. Исправь папку игры в настройках и повтори.", new [] { "The game folder includes unrelated files. No data was removed. Correct the game folder in settings and try again.", "Настройки указывают на слишком широкую папку. Данные не удалены. Исправь папку игры в настройках и повтори.", "Папка гри охоплює сторонні файли. Дані не видалено. Виправ папку гри в налаштуваннях і повтори спробу.", "A pasta do jogo inclui ficheiros alheios. Nenhum dado foi removido. Corrige a pasta do jogo nas definições e tenta novamente.", "La carpeta del juego incluye archivos ajenos. No se eliminó ningún dato. Corrige la carpeta del juego en los ajustes y vuelve a intentarlo." } },
            { "Папка игры пересекается с папкой установленного лаунчера. Удали или перемести лаунчер отдельно перед очисткой данных.", new [] { "The game and launcher folders overlap. Remove or move the launcher before deleting the game data.", "Папка игры пересекается с папкой установленного лаунчера. Удали или перемести лаунчер отдельно перед очисткой данных.", "Папки гри та лаунчера перетинаються. Видали або перемісти лаунчер перед видаленням ігрових даних.", "As pastas do jogo e do launcher sobrepõem-se. Remove ou move o launcher antes de apagar os dados do jogo.", "Las carpetas del juego y del lanzador se superponen. Elimina o mueve el lanzador antes de borrar los datos." } },
            { "Файл лаунчера изменён. Переустанови Ralmeto перед удалением.", new [] { "The launcher file has changed. Reinstall Ralmeto before uninstalling.", "Файл лаунчера изменён. Переустанови Ralmeto перед удалением.", "Файл лаунчера змінено. Перевстанови Ralmeto перед видаленням.", "O ficheiro do launcher foi alterado. Reinstala o Ralmeto antes de o desinstalar.", "El archivo del lanzador ha cambiado. Reinstala Ralmeto antes de desinstalarlo." } },
            { "Файл удаления изменён. Переустанови Ralmeto перед удалением.", new [] { "The uninstaller file has changed. Reinstall Ralmeto before uninstalling.", "Файл удаления изменён. Переустанови Ralmeto перед удалением.", "Файл деінсталятора змінено. Перевстанови Ralmeto перед видаленням.", "O ficheiro do desinstalador foi alterado. Reinstala o Ralmeto antes de o desinstalar.", "El archivo del desinstalador ha cambiado. Reinstala Ralmeto antes de desinstalarlo." } },
            { "Закрой Ralmeto перед удалением.", new [] { "Close Ralmeto before uninstalling.", "Закрой Ralmeto перед удалением.", "Закрий Ralmeto перед видаленням.", "Fecha o Ralmeto antes de o desinstalar.", "Cierra Ralmeto antes de desinstalarlo." } },
            { "Не удалось установить Microsoft WebView2 (код {0}). Проверь интернет и повтори установку.", new [] { "Could not install Microsoft WebView2 (code {0}). Check your connection and try again.", "Не удалось установить Microsoft WebView2 (код {0}). Проверь интернет и повтори установку.", "Не вдалося встановити Microsoft WebView2 (код {0}). Перевір з’єднання й повтори спробу.", "Não foi possível instalar o Microsoft WebView2 (código {0}). Verifica a ligação e tenta novamente.", "No se pudo instalar Microsoft WebView2 (código {0}). Comprueba la conexión e inténtalo de nuevo." } },
            { "ОБНОВЛЕНИЕ", new [] { "UPDATE", "ОБНОВЛЕНИЕ", "ОНОВЛЕННЯ", "ATUALIZAÇÃO", "ACTUALIZACIÓN" } },
            { "Проверяем обновления", new [] { "Checking for updates", "Проверяем обновления", "Перевіряємо оновлення", "A procurar atualizações", "Buscando actualizaciones" } },
            { "Подключаемся к серверу Ralmeto", new [] { "Connecting to Ralmeto", "Подключаемся к серверу Ralmeto", "Підключаємося до Ralmeto", "A ligar ao Ralmeto", "Conectando con Ralmeto" } },
            { "Не найден компонент обновления Ralmeto.", new [] { "A Ralmeto update component is missing.", "Не найден компонент обновления Ralmeto.", "Не знайдено компонент оновлення Ralmeto.", "Falta um componente de atualização do Ralmeto.", "Falta un componente de actualización de Ralmeto." } },
            { "Скачиваем Ralmeto", new [] { "Downloading Ralmeto", "Скачиваем Ralmeto", "Завантажуємо Ralmeto", "A descarregar o Ralmeto", "Descargando Ralmeto" } },
            { "Ralmeto актуален", new [] { "Ralmeto is up to date", "Ralmeto актуален", "Ralmeto оновлено", "O Ralmeto está atualizado", "Ralmeto está actualizado" } },
            { "Запускаем лаунчер", new [] { "Starting the launcher", "Запускаем лаунчер", "Запускаємо лаунчер", "A abrir o launcher", "Iniciando el lanzador" } },
            { "Проверяем обновление", new [] { "Verifying the update", "Проверяем обновление", "Перевіряємо оновлення", "A verificar a atualização", "Verificando la actualización" } },
            { "Проверяем подпись и целостность", new [] { "Checking signature and integrity", "Проверяем подпись и целостность", "Перевіряємо підпис і цілісність", "A verificar a assinatura e a integridade", "Comprobando la firma y la integridad" } },
            { "Запускаем Ralmeto ", new [] { "Starting Ralmeto ", "Запускаем Ralmeto ", "Запускаємо Ralmeto ", "A abrir o Ralmeto ", "Iniciando Ralmeto " } },
            { "Продолжаем без обновления", new [] { "Continuing without the update", "Продолжаем без обновления", "Продовжуємо без оновлення", "A continuar sem atualizar", "Continuando sin actualizar" } },
            { "Запускаем установленную версию", new [] { "Starting the installed version", "Запускаем установленную версию", "Запускаємо встановлену версію", "A abrir a versão instalada", "Iniciando la versión instalada" } },
            { "Персональный манифест недоступен.", new [] { "The personal update manifest is unavailable.", "Персональный манифест недоступен.", "Персональний маніфест недоступний.", "O manifesto pessoal está indisponível.", "El manifiesto personal no está disponible." } },
            { "Манифест обновлений слишком большой.", new [] { "The update manifest is too large.", "Манифест обновлений слишком большой.", "Маніфест оновлень завеликий.", "O manifesto da atualização é demasiado grande.", "El manifiesto de actualización es demasiado grande." } },
            { "Версия Ralmeto некорректна.", new [] { "Invalid Ralmeto version.", "Версия Ralmeto некорректна.", "Неприпустима версія Ralmeto.", "Versão do Ralmeto inválida.", "La versión de Ralmeto no es válida." } },
            { "Манифест содержит недопустимые параметры.", new [] { "The manifest contains invalid parameters.", "Манифест содержит недопустимые параметры.", "Маніфест містить неприпустимі параметри.", "O manifesto contém parâmetros inválidos.", "El manifiesto contiene parámetros no válidos." } },
            { "Сборка Ralmeto превышает размер из манифеста.", new [] { "The Ralmeto build is larger than the manifest specifies.", "Сборка Ralmeto превышает размер из манифеста.", "Збірка Ralmeto перевищує розмір із маніфесту.", "A versão do Ralmeto é maior do que o manifesto indica.", "La compilación de Ralmeto supera el tamaño indicado en el manifiesto." } },
            { "Размер обновления не совпадает с манифестом.", new [] { "The update size does not match the manifest.", "Размер обновления не совпадает с манифестом.", "Розмір оновлення не відповідає маніфесту.", "O tamanho da atualização não corresponde ao manifesto.", "El tamaño de la actualización no coincide con el manifiesto." } },
            { "Проверка подписи Ralmeto не завершилась.", new [] { "Signature verification did not finish.", "Проверка подписи Ralmeto не завершилась.", "Перевірка підпису Ralmeto не завершилася.", "A verificação da assinatura não terminou.", "La verificación de la firma no terminó." } },
            { "Обновление Ralmeto не прошло проверку подписи.", new [] { "The Ralmeto update failed signature verification.", "Обновление Ralmeto не прошло проверку подписи.", "Оновлення Ralmeto не пройшло перевірку підпису.", "A atualização do Ralmeto falhou a verificação da assinatura.", "La actualización de Ralmeto no superó la verificación de la firma." } },
            { "Удалить Ralmeto", new [] { "Uninstall Ralmeto", "Удалить Ralmeto", "Видалити Ralmeto", "Desinstalar o Ralmeto", "Desinstalar Ralmeto" } }
        };

    /// <summary>
    /// Looks up the exact source string and returns the cell for the current column. Text with no
    /// row, such as a string with a number appended at run time, comes back unchanged instead of
    /// failing. Example: on a Ukrainian system T("Обзор") finds its row, Column is 2 and the result
    /// is "Огляд"; on a French system Column is -1, the clamp gives 0 and the result is "Browse".
    /// Rows containing {0} return a format string, so any formatting is applied to the result after
    /// the call.
    /// </summary>
    internal static string T(string source)
    {
        string[] languages;
        // One hash lookup both tests for the row and fetches it. Dictionary keys cannot be null,
        // so T(null) throws ArgumentNullException here rather than returning null.
        if (!Text.TryGetValue(source, out languages)) return source;
        // Math.Max turns the -1 that Column reports for an unsupported code into 0, the English
        // column. Column is read once per call, so the index is worked out fresh for every string
        // translated.
        return languages[Math.Max(0, Column)];
    }

    /// <summary>
    /// Translates a subtree in place, depth first, parent before children, starting from the
    /// element passed in. Only the logical tree is walked, so parts that exist only in the visual
    /// tree, such as the contents of a control template, are not reached. Elements added to the
    /// tree after the call keep their Russian text until they are passed to Apply or T themselves.
    /// </summary>
    internal static void Apply(DependencyObject element)
    {
        // The as-casts make each check a no-op for other element types. TextBlock and
        // ContentControl do not derive from each other, so at most one of the two assignments runs
        // for any element.
        var text = element as TextBlock;
        // The whole Text must equal a key. A TextBlock reading "Скачиваем Ralmeto" is translated,
        // while one reading "Скачиваем Ralmeto 45%" has no row and keeps its Russian text.
        if (text != null) text.Text = T(text.Text);

        var content = element as ContentControl;
        // Only string content is translated. A button whose Content is a panel is skipped here,
        // and the panel's own TextBlocks are reached through the children loop below. Other
        // text-bearing properties, such as a window's Title, a string Header or a string ToolTip,
        // are never touched by this walk.
        if (content != null && content.Content is string) content.Content = T((string)content.Content);

        // LogicalTreeHelper.GetChildren yields plain objects, and a logical child may be a string
        // or other data item rather than an element. The as-cast below returns null for those
        // instead of throwing, so they are skipped.
        foreach (var child in LogicalTreeHelper.GetChildren(element))
        {
            var dependency = child as DependencyObject;
            // Each level of nesting adds one recursive call, so stack depth follows the depth of
            // the logical tree. A panel, border or other element that is neither a TextBlock nor a
            // ContentControl is still visited, so its children are reached.
            if (dependency != null) Apply(dependency);
        }
    }
}
