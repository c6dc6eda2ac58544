using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.SceneManagement;
using UnityEngine.Advertisements;
using System;
using HardCodeLab.TutorialMaster;

public class Map : MonoBehaviour {                                                  //Карта (инкубатор)
    [Header("Map UI")]                                                              //|
    public GameObject[] pages;                                                      //Страницы карты
    public GameObject[] lockers;                                                    //Замочки (Закрытые страницы)
    public Text pagesCounter;                                                       //Счётчик страниц
    public Text locationHeader;                                                     //Название местности

    public Text[] bases1;                                                           //Табло состояния баз в городе
    public Text champFight1;                                                        //Табло состояния "Чемпионатного боя" в городе
    public Text champConstruct1;                                                    //Табло состояния "Чемпионатной стройки" в городе
    public Text trash1;                                                             //Табло размещённых ботов в городе

    public Text[] bases2;                                                           //Табло состояния баз в поселении
    public Text champFight2;                                                        //Табло состояния "Чемпионатного боя" в поселении
    public Text champConstruct2;                                                    //Табло состояния "Чемпионатной стройки" в поселении
    public Text trash2;                                                             //Табло размещённых ботов в поселении

    public Text[] bases3;                                                           //Табло состояния баз в посёлке
    public Text champFight3;                                                        //Табло состояния "Чемпионатного боя" в посёлке
    public Text champConstruct3;                                                    //Табло состояния "Чемпионатной стройки" в посёлке
    public Text trash3;                                                             //Табло размещённых ботов в посёлке

    public Text[] bases4;                                                           //Табло состояния баз в руинах
    public Text champFight4;                                                        //Табло состояния "Чемпионатного боя" в руинах
    public Text champConstruct4;                                                    //Табло состояния "Чемпионатной стройки" в руинах
    public Text trash4;                                                             //Табло размещённых ботов в руинах

    public Text botsCounter;                                                        //Табло счётчика роботов (общее табло)
    public Text coinsCounter;                                                       //Табло счётчика монет (общее табло)

    private int pageID;                                                             //Текущий ID страницы
    private int currentBaseID;                                                      //Текущий ID базы
    private int currentPartID;                                                      //Текущий ID места под деталь

    [Header("Base")]                                                                //|
    public GameObject basePanel;                                                    //Панель базы
    public GameObject robotsPanel;                                                  //Панель выбора робота
    public Transform robotsContent;                                                 //Родитель контейнера с роботами
    public GameObject robotsItem;                                                   //Префаб строки с роботом
    public Button addRobotButton;                                                   //Кнопка выбора/отмены выбора робота в базе
    public GameObject addRobotBG;                                                   //Подложка кнопки выбора/отмены выбора робота в базе
    public GameObject addRobotPlus;                                                 //Надпись "ВЫБРАТЬ" кнопки выбора/отмены выбора робота в базе
    public GameObject addRobotMinus;                                                //Надпись "ОТМЕНА" кнопки выбора/отмены выбора робота в базе
    public Image addRobotIcon;                                                      //Аватарка кнопки выбора/отмены выбора робота в базе
    public GameObject partsPanel;                                                   //Панель выбора детали
    public Transform partsContent;                                                  //Родитель контейнера с деталями
    public GameObject partsItem;                                                    //Префаб строки с деталью
    public Button[] addPartButton;                                                  //Кнопка выбора детали базы
    public GameObject[] addPartBG;                                                  //Подложка кнопки выбора детали базы
    public GameObject[] addPartPlus;                                                //Надпись "ВЫБРАТЬ" в кнопкt выбора детали базы
    public GameObject[] addPartMinus;                                               //Надпись "ОТМЕНА" в кнопкt выбора детали базы
    public Image[] addPartIcon;                                                     //Иконка детали на кнопке выбора детали базы
    public Text baseHeader;                                                         //Заголовок на панели базы
    public Button startButton;                                                      //Кнопка запуска базы

    [Header("ChampConstruct")]                                                      //|
    public GameObject champConstructPanel;                                          //Паннель "Чемпионатной стройки"
    public Text champConstructCost;                                                 //Надпись с ценой "Чемпионатной стройки"
    private int constructCost;                                                      //Стоимость "Чемпионатной стройки"

    [Header("Trash")]                                                               //|
    public GameObject trashPanel;                                                   //Паннель отправки ботов в свалку
    public Text trashHeader;                                                        //Заголовок паннели отправки ботов в свалку
    public Slider botsSlider;                                                       //Ползунок выбора количества отправляемых ботов
    public Text botsActiveCounter;                                                  //Счётчик отправленных ботов
    public Text botsCurrentCounter;                                                 //Счётчик выбора ботов
    public Text botsReturnTime;                                                     //Время возвращения ближайшего робота
    public AudioClip botsAddClip;                                                   //Звук успешной отправки ботов
    public AudioClip botsSliderClip;                                                //Звук перемещения ползунка

    [Header("Audio")]                                                               //|
    public AudioSource sound;                                                       //Звуковой источник
    public AudioSource music;                                                       //Музыкальный источник
    public AudioClip click;                                                         //Клик
    public AudioClip cancelClip;                                                    //Отмена
    public AudioClip coinsClip;                                                     //Списывание средств

    [Header("Misc")]                                                                //|
    public Animator anim;                                                           //Аниматор
    public Text loadConsole;                                                        //Текст при загрузке
    public MapTutorial tutorial;                                                    //Туториал (постановка первой гусеницы)
    public TutorialMasterManager tutorialMngr;                                      //Туториал (основной туториал)
    [HideInInspector]
    public Loader loader;                                                           //Загрузчик
    public XML xml;                                                                 //XML сервис
    TruckParts[] parts = new TruckParts[4];                                         //Детали базы
    public Ads ads;                                                                 //Реклама

    private void Awake() {                                                          //Обработка до первого кадра
        loader = GameObject.FindGameObjectWithTag("Loader").GetComponent<Loader>(); //Находим загрузчик на сцене со всеми константами
    }

    private void Start() {                                                          //Обработка при старте сцены
        if (!xml.isLoaded) {                                                        //Если XML не загружен
            xml.Load();                                                             //Загружаем XML
        }

        #region База: 1
        for (int i = 0; i < xml.tbotxml.bases1.Length; i++) {                       //Для всех баз
            if (xml.tbotxml.bases1[i].isActive) {                                   //Если база активна
                bases1[i].text = Locale.GetDescription("active");                   //Устанавливаем в НА ЗАДАНИИ
                bases1[i].color = Color.red;                                        //И меняем цвет в красный
            }
            else {                                                                  //Иначе
                bases1[i].text = Locale.GetDescription("inactive");                 //Устанавливаем в ОЖИДАЕТ
                bases1[i].color = Color.green;                                      //И меняем цвет в зелёный
            }
        }
        #endregion

        #region База: 2
        for (int i = 0; i < xml.tbotxml.bases2.Length; i++) {                       //Для всех баз
            if (xml.tbotxml.bases2[i].isActive) {                                   //Если база активна
                bases2[i].text = Locale.GetDescription("active");                   //Устанавливаем в НА ЗАДАНИИ
                bases2[i].color = Color.red;                                        //И меняем цвет в красный
            }
            else {                                                                  //Иначе
                bases2[i].text = Locale.GetDescription("inactive");                 //Устанавливаем в ОЖИДАЕТ
                bases2[i].color = Color.green;                                      //И меняем цвет в зелёный
            }
        }
        #endregion

        #region База: 3
        for (int i = 0; i < xml.tbotxml.bases3.Length; i++) {                       //Для всех баз
            if (xml.tbotxml.bases3[i].isActive) {                                   //Если база активна
                bases3[i].text = Locale.GetDescription("active");                   //Устанавливаем в НА ЗАДАНИИ
                bases3[i].color = Color.red;                                        //И меняем цвет в красный
            }
            else {                                                                  //Иначе
                bases3[i].text = Locale.GetDescription("inactive");                 //Устанавливаем в ОЖИДАЕТ
                bases3[i].color = Color.green;                                      //И меняем цвет в зелёный
            }
        }
        #endregion

        #region База: 4
        for (int i = 0; i < xml.tbotxml.bases4.Length; i++) {                       //Для всех баз
            if (xml.tbotxml.bases4[i].isActive) {                                   //Если база активна
                bases4[i].text = Locale.GetDescription("active");                   //Устанавливаем в НА ЗАДАНИИ
                bases4[i].color = Color.red;                                        //И меняем цвет в красный
            }
            else {                                                                  //Иначе
                bases4[i].text = Locale.GetDescription("inactive");                 //Устанавливаем в ОЖИДАЕТ
                bases4[i].color = Color.green;                                      //И меняем цвет в зелёный
            }
        }
        #endregion

        #region Табло списка чемпионатов
        if (xml.tbotxml.champFight1 == 0) champFight1.text = "---";                 //На аккаунте 0 уровень - устанавливаем в ДЕФИС
        else champFight1.text = Locale.GetDescription("champStage" + xml.tbotxml.champFight1);//Иначе - устанавливаем в номер уровня

        if (xml.tbotxml.champConstruct1 == 0) champConstruct1.text = "---";         //На аккаунте 0 место - устанавливаем в ДЕФИС
        else champConstruct1.text = xml.tbotxml.champConstruct1 + " " + Locale.GetDescription("champPlace");//Иначе - устанавливаем в номер уровня

        if (xml.tbotxml.champFight2 == 0) champFight2.text = "---";                 //На аккаунте 0 уровень - устанавливаем в ДЕФИС
        else champFight2.text = Locale.GetDescription("champStage" + xml.tbotxml.champFight2);

        if (xml.tbotxml.champConstruct2 == 0) champConstruct2.text = "---";         //На аккаунте 0 место - устанавливаем в ДЕФИС
        else champConstruct2.text = xml.tbotxml.champConstruct2 + " " + Locale.GetDescription("champPlace");

        if (xml.tbotxml.champFight3 == 0) champFight3.text = "---";                 //На аккаунте 0 уровень - устанавливаем в ДЕФИС
        else champFight3.text = Locale.GetDescription("champStage" + xml.tbotxml.champFight3);

        if (xml.tbotxml.champConstruct3 == 0) champConstruct3.text = "---";         //На аккаунте 0 место - устанавливаем в ДЕФИС
        else champConstruct3.text = xml.tbotxml.champConstruct3 + " " + Locale.GetDescription("champPlace");

        if (xml.tbotxml.champFight4 == 0) champFight4.text = "---";                 //На аккаунте 0 уровень - устанавливаем в ДЕФИС
        else champFight4.text = Locale.GetDescription("champStage" + xml.tbotxml.champFight4);

        if (xml.tbotxml.champConstruct4 == 0) champConstruct4.text = "---";         //На аккаунте 0 место - устанавливаем в ДЕФИС
        else champConstruct4.text = xml.tbotxml.champConstruct4 + " " + Locale.GetDescription("champPlace");
        #endregion

        #region Табло свалок
        trash1.text = xml.tbotxml.trash1.Count.ToString();                          //Устанавливаем колличество ботов на свалке в городе
        trash2.text = xml.tbotxml.trash2.Count.ToString();                          //Устанавливаем колличество ботов на свалке в поселении
        trash3.text = xml.tbotxml.trash3.Count.ToString();                          //Устанавливаем колличество ботов на свалке в посёлке
        trash4.text = xml.tbotxml.trash4.Count.ToString();                          //Устанавливаем колличество ботов на свалке в руинах
        #endregion

        locationHeader.text = Locale.GetDescription("area1").ToUpper();             //Устанавливаем заголовок "ГОРОД"

        int countLocked = 0;                                                        //Счётчик заблокированных баз
        foreach (var base_ in xml.tbotxml.bases1) if (!base_.isActive) countLocked++;//В городе все ожидающие базы - заблокированные
        if (countLocked != 4) lockers[1].SetActive(true);                           //Если не все базы в городе заблокированы - включаем замочек на следующей странице
        else NextPageNoSound();                                                     //Иначе - открываем следующую страницу

        countLocked = 0;                                                            //Обнуляем счётчик заблокированных баз
        foreach (var base_ in xml.tbotxml.bases2) if (!base_.isActive) countLocked++;//В поселении все ожидающие базы - заблокированные
        if (countLocked != 4) lockers[2].SetActive(true);                           //Если не все базы в поселении заблокированы - включаем замочек на следующей странице
        else NextPageNoSound();                                                     //Иначе - открываем следующую страницу

        countLocked = 0;                                                            //Обнуляем счётчик заблокированных баз
        foreach (var base_ in xml.tbotxml.bases3) if (!base_.isActive) countLocked++;//В посёлке все ожидающие базы - заблокированные
        if (countLocked != 4) lockers[3].SetActive(true);                           //Если не все базы в посёлке заблокированы - включаем замочек на следующей странице
        else NextPageNoSound();                                                     //Иначе - открываем следующую страницу

        botsCounter.text = xml.tbotxml.bots.ToString();                             //Устанавливаем количество ботов в общем табло роботов
        coinsCounter.text = xml.tbotxml.coins.ToString();                           //Устанавливаем количество монет в общем табло монет

        parts[0] = new TruckParts();                                                //Создаём место для первой детали
        parts[1] = new TruckParts();                                                //Создаём место для второй детали
        parts[2] = new TruckParts();                                                //Создаём место для третьей детали
        parts[3] = new TruckParts();                                                //Создаём место для четвёртой детали
    }

    #region Страницы
    public void NextPageNoSound() {                                                 //Следующей страницы без звука
        if (pageID < pages.Length - 1) {                                            //Если страница определена
            pageID++;                                                               //Меняем ID
            pagesCounter.text = (pageID+1).ToString() + "/" + pages.Length;         //Устанавливаем оборот страниц
            pages[pageID - 1].SetActive(false);                                     //Выключаем старую страницу
            pages[pageID].SetActive(true);                                          //Включаем новую страницу
            locationHeader.text = Locale.GetDescription("area" + (pageID+1)).ToUpper();//Меняем заголовок местности
        }
    }
    public void NextPage() {                                                        //Следующей страницы
        sound.PlayOneShot(click);                                                   //Щёлчок
        if (pageID < pages.Length - 1) {                                            //Если страница определена
            pageID++;                                                               //Меняем ID
            pagesCounter.text = (pageID + 1).ToString() + "/" + pages.Length;       //Устанавливаем оборот страниц
            pages[pageID - 1].SetActive(false);                                     //Выключаем старую страницу
            pages[pageID].SetActive(true);                                          //Включаем новую страницу
            locationHeader.text = Locale.GetDescription("area" + (pageID + 1)).ToUpper();//Меняем заголовок местности
        }
    }


    public void PrevPage() {                                                        //Предыдущей страницы
        sound.PlayOneShot(click);                                                   //Щёлчок           
        if (pageID > 0) {                                                           //Если страница не первая
            pageID--;                                                               //Меняем ID
            pagesCounter.text = (pageID+1).ToString() + "/" + pages.Length;         //Устанавливаем оборот страниц
            pages[pageID + 1].SetActive(false);                                     //Выключаем старую страницу
            pages[pageID].SetActive(true);                                          //Включаем новую страницу
            locationHeader.text = Locale.GetDescription("area" + (pageID+1)).ToUpper();//Меняем заголовок местности
        }
    }
    #region База
    public void OpenBase(int baseID) {                                              //Открытие базы
        sound.PlayOneShot(click);                                                   //Щёлчок
        bool needBreak = false;                                                     //Временной флаг не преждевременного завершения
        switch (baseID) {                                                           //По ID базы
            case 11: needBreak = !xml.tbotxml.bases1[0].isActive; break;            //Город, 1ый блок: если база не активна - выходим из метода
            case 12: needBreak = !xml.tbotxml.bases1[1].isActive; break;            //Город, 2ой блок: если база не активна - выходим из метода
            case 13: needBreak = !xml.tbotxml.bases1[2].isActive; break;            //Город, 3ий блок: если база не активна - выходим из метода
            case 14: needBreak = !xml.tbotxml.bases1[3].isActive; break;            //Город, 4ый блок: если база не активна - выходим из метода

            case 21: needBreak = !xml.tbotxml.bases2[0].isActive; break;            //Поселение, 1ый блок: если база не активна - выходим из метода
            case 22: needBreak = !xml.tbotxml.bases2[1].isActive; break;            //Поселение, 2ой блок: если база не активна - выходим из метода
            case 23: needBreak = !xml.tbotxml.bases2[2].isActive; break;            //Поселение, 3ий блок: если база не активна - выходим из метода
            case 24: needBreak = !xml.tbotxml.bases2[3].isActive; break;            //Поселение, 4ый блок: если база не активна - выходим из метода

            case 31: needBreak = !xml.tbotxml.bases3[0].isActive; break;            //Посёлок, 1ый блок: если база не активна - выходим из метода
            case 32: needBreak = !xml.tbotxml.bases3[1].isActive; break;            //Посёлок, 2ой блок: если база не активна - выходим из метода
            case 33: needBreak = !xml.tbotxml.bases3[2].isActive; break;            //Посёлок, 3ий блок: если база не активна - выходим из метода
            case 34: needBreak = !xml.tbotxml.bases3[3].isActive; break;            //Посёлок, 4ый блок: если база не активна - выходим из метода

            case 41: needBreak = !xml.tbotxml.bases4[0].isActive; break;            //Руины, 1ый блок: если база не активна - выходим из метода
            case 42: needBreak = !xml.tbotxml.bases4[1].isActive; break;            //Руины, 2ой блок: если база не активна - выходим из метода
            case 43: needBreak = !xml.tbotxml.bases4[2].isActive; break;            //Руины, 3ий блок: если база не активна - выходим из метода
            case 44: needBreak = !xml.tbotxml.bases4[3].isActive; break;            //Руины, 4ый блок: если база не активна - выходим из метода
        }

        if (!needBreak) {                                                           //Если выход из метода не требуется
            currentBaseID = baseID;                                                 //Меняем текущий ID
            baseHeader.text = Locale.GetDescription("base" + (baseID % 10)).ToUpper() + ". " + Locale.GetDescription("cargo").ToUpper();//Устанавливаем заголовок
            addRobotButton.onClick.RemoveAllListeners();                            //Очищаем слушателей кнопки "ВЫБРАТЬ/ОТМЕНА"
            addRobotButton.onClick.AddListener(() => { OpenRobotSelection(); });    //Выбор робота

            for (int i = 0; i < addPartButton.Length; i++) {                        //Для всех кнопок выбора деталей
                addPartButton[i].enabled = true;                                    //Включаем отклик кнопки
                addPartButton[i].onClick.RemoveAllListeners();                      //Очищаем слушателей кнопки "ВЫБРАТЬ/ОТМЕНА"
                int tempID = i;                                                     //Временное хранение текущего ID детали
                addPartButton[i].onClick.AddListener(() => { OpenPartSelection(tempID); });//Выбор детали
            }

            startButton.onClick.RemoveAllListeners();                               //Очищаем слушателей кнопки "СТАРТ"
            startButton.onClick.AddListener(() => { StartBase(); });                //Добавляем слушателя

            basePanel.SetActive(true);                                              //Включаем панель базы
        }
    }
    public void CloseBase() {                                                       //Закрытие базы
        for (int i = 0; i < xml.tbotxml.truckParts.Count; i++) {                    //Для всех деталей базы
            MyParts item = new MyParts();
            item.id = xml.tbotxml.truckParts[i].id;                                 //Устанавливаем ID детали
            item.health = xml.tbotxml.truckParts[i].health;                         //Устанавливаем здоровье детали
            item.count = 1;                                                         //Колличество в единицах
            xml.tbotxml.myParts.Add(item);                                          //Отправляем деталь в список деталей аккаунта
        }

        for (int i = 0; i < 4; i++) {                                               //Для всех кнопок выбора деталей
            addPartBG[i].SetActive(true);                                           //Включаем подложку
            addPartIcon[i].sprite = null;                                           //Отменяем иконку
            addPartIcon[i].gameObject.SetActive(false);                             //Выключаем иконку
            addPartPlus[i].SetActive(true);                                         //Включаем надпись ВЫБРАТЬ
            addPartMinus[i].SetActive(false);                                       //Выключаем надпись ОТМЕНА
            addPartButton[i].onClick.RemoveAllListeners();                          //Очищаем слушателей кнопки "ВЫБРАТЬ/ОТМЕНА"
            int tempID = i;
            addPartButton[i].onClick.AddListener(() => { OpenPartSelection(tempID); });//Выбор детали
        }
        xml.tbotxml.truckParts.Clear();                                             //Чистим список деталей
        CancelRobot();                                                              //Отменяем выбор робота
        basePanel.SetActive(false);                                                 //Выключаем панель базы
    }

    #region Выбор Робота
    public void OpenRobotSelection() {                                              //Выбор робота
        sound.PlayOneShot(click);                                                   //Щёлчок
        foreach (Transform child in robotsContent) Destroy(child.gameObject);       //Уничтожаем всех роботов

        if (xml.tbotxml.myRobots != null) {                                         //Если есть роботы
            for (int i = 0; i < xml.tbotxml.myRobots.Count; i++) {                  //Для каждого робота
                RobotItem robot = Instantiate(robotsItem, robotsContent).GetComponent<RobotItem>();//Создаём префаб робота

                robot.id = xml.tbotxml.myRobots[i].avaFile;                         //Устанавливаем ID робота
                robot.ava.sprite = xml.LoadAvatar(xml.tbotxml.myRobots[i].avaFile);
                robot.robotName.text = xml.tbotxml.myRobots[i].robotName;           //Устанавливаем имя робота
                robot.robotSpeed.text = Locale.GetDescription("speed") + ": " + xml.tbotxml.myRobots[i].speedRating.ToString("F0");//Рейтинг скорости
                robot.robotDamage.text = Locale.GetDescription("damage") + ": " + xml.tbotxml.myRobots[i].damageRating.ToString("F0");//Рейтинг урона
                robot.robotFirerate.text = Locale.GetDescription("firerate") + ": " + xml.tbotxml.myRobots[i].firerateRating.ToString("F0");//Рейтинг скорострельности
                robot.robotDistance.text = Locale.GetDescription("distance") + ": " + xml.tbotxml.myRobots[i].distanceRating.ToString("F0");//Рейтинг дальности
                robot.robotResistance.text = Locale.GetDescription("resistance") + ": " + xml.tbotxml.myRobots[i].resistanceRating.ToString("F0");//Рейтинг сопротивления урону
                robot.robotWeight.text = Locale.GetDescription("weight") + ": " + xml.tbotxml.myRobots[i].weightRating.ToString("F0");//Рейтинг масы робота
                robot.robotHealth.text = Locale.GetDescription("health") + ": " + xml.tbotxml.myRobots[i].healthRating.ToString("F0") + "%";//Рейтинг здоровья
                robot.robotOverall.text = xml.tbotxml.myRobots[i].overallRating.ToString();//Общий рейтинг
                robot.map = this;                                                   //Устанавливаем ссылку мапы
            }
        }
        robotsPanel.SetActive(true);                                                //Включаем панель роботов

        if (tutorial.isTutorial) {                                                  //Перенаправление туториала
            var robots = FindObjectsOfType<RobotItem>();                            //Нам нужнен любой робот чтобы установить стрелку туториала на кнопку "ВЫБРАТЬ"
            tutorialMngr.Tutorials[0].Stages[11].Modules.Arrows[0].Settings.UITarget = robots[0].gameObject.GetComponentInChildren<Button>().gameObject.GetComponent<RectTransform>();//Перенаправление указателя на первой инструкции к данному объекту
            tutorialMngr.NextStage();                                               //Запускаем 12ую инструкцию туториала
        }
    }
    public void CloseRobotSelection() {                                             //Закрытие выбора роботов
        sound.PlayOneShot(click);                                                   //Щёлчок
        robotsPanel.SetActive(false);                                               //Выключаем панель роботов
    }
    public void ChooseRobot(string robotID) {                                       //Выбор робота
        sound.PlayOneShot(click);                                                   //Щёлчок
        for (int i = 0; i < xml.tbotxml.myRobots.Count; i++) {                      //Для каждого робота в списке
            if (xml.tbotxml.myRobots[i].avaFile == robotID) {                       //Если ID совпадает
                xml.tbotxml.activeRobot = xml.tbotxml.myRobots[i];                  //Устанавливаем его активным
                xml.tbotxml.myRobots.RemoveAt(i);                                   //Выкидываем из списка
                break;
            }
        }

        addRobotBG.SetActive(false);                                            //Выключаем подложку кнопки "ВЫБРАТЬ/ОТМЕНА"
        Texture2D tex = xml.LoadAvatarTexture(robotID);                         //Получаем текстуру аватара
        addRobotIcon.sprite = Sprite.Create(tex, new Rect(0, 0, tex.width, tex.height), new Vector2(0.5f, 0.5f));//Создаём спрайт и заменяем его в иконке
        addRobotIcon.gameObject.SetActive(true);                                //Включаем иконку
        addRobotPlus.SetActive(false);                                          //Выключаем надпись "ВЫБРАТЬ"
        addRobotMinus.SetActive(true);                                          //Включаем надпись "ОТМЕНА"
        addRobotButton.onClick.RemoveAllListeners();                            //Очищаем слушателей кнопки "ВЫБРАТЬ/ОТМЕНА"
        addRobotButton.onClick.AddListener(() => { CancelRobot(); });           //Отмена выбора робота
        robotsPanel.SetActive(false);                                           //Выключаем панель роботов

        if (tutorial.isTutorial) tutorialMngr.NextStage();                      //Запускаем 13ую инструкцию туториала
    }
    public void CancelRobot() {                                                 //Отмена выбора робота
        sound.PlayOneShot(cancelClip);                                          //Щёлчок
        addRobotBG.SetActive(true);                                             //Включаем подложку кнопки "ВЫБРАТЬ/ОТМЕНА"
        addRobotIcon.sprite = null;                                             //Отменяем спрайт аватара
        addRobotIcon.gameObject.SetActive(false);                               //Выключаем иконку
        addRobotPlus.SetActive(true);                                           //Включаем надпись "ВЫБРАТЬ"
        addRobotMinus.SetActive(false);                                         //Выключаем надпись "ОТМЕНА"
        addRobotButton.onClick.RemoveAllListeners();                            //Очищаем слушателей кнопки "ВЫБРАТЬ/ОТМЕНА"
        addRobotButton.onClick.AddListener(() => { OpenRobotSelection(); });    //Включаем слушателя кнопки выбора робота
        if(xml.tbotxml.activeRobot != null)
            xml.tbotxml.myRobots.Add(xml.tbotxml.activeRobot);                  //Отправляем робота в список роботов пользователя
        xml.tbotxml.activeRobot = null;                                         //Выкидываем робота с руки
    }
    #endregion
    #region Выбор детали
    public void OpenPartSelection(int buttonID) {                               //Открытие выбора деталей
        currentPartID = buttonID;                                               //Устанавливаем текущую деталь
        sound.PlayOneShot(click);                                               //Щёлчок
        foreach (Transform child in partsContent) Destroy(child.gameObject);    //Уничтожаем все детали

        if (xml.tbotxml.myParts != null) {                                      //Если имеются детали
            for (int i = 0; i < xml.tbotxml.myParts.Count; i++) {               //Для каждой детали из списка
                SkladItem part = Instantiate(partsItem, partsContent)
                    .GetComponent<SkladItem>();                                 //Создаём префаб детали

                part.id = xml.tbotxml.myParts[i].id;                            //Устанавливаем ID детали
                part.itemIcon.sprite = Resources.Load<Sprite> ("ItemIcons/Icon_" + part.id);//Устанавливаем иконку детали
                part.itemName.text = Locale.GetDescription("itemname" + part.id);//Устанавливаем наименование детали
                part.itemDesc.text = Locale.GetDescription("itemdesc" + part.id);//Устанавливаем описание детали
                part.health = xml.tbotxml.myParts[i].health;                    //Устанавливаем существующее здоровье детали
                part.itemHealth.text = Locale.GetDescription("health") + ": " + Mathf.RoundToInt(xml.tbotxml.myParts[i].health / Helpers.GetMaxHealth(part.id) * 100f) + "%";
                part.map = this;                                                //Устанавливаем ссылку мапы
            }
        }
        partsPanel.SetActive(true);                                             //Включаем панель деталей
    }
    public void ClosePartSelection() {                                          //Закрытие выбора деталей
        sound.PlayOneShot(click);                                               //Щёлчок
        partsPanel.SetActive(false);                                            //Выключаем панель выбора деталей
    }
    public void ChoosePart(int partID, float partHealth) {                      //Выбор детали
        sound.PlayOneShot(click);                                               //Щёлчок
        for (int i = 0; i < xml.tbotxml.myParts.Count; i++) {                   //Для всех деталей
            if (xml.tbotxml.myParts[i].id == partID && 
                xml.tbotxml.myParts[i].health == partHealth) {                  //Если ID и здоровье совпадают             
                TruckParts part = new TruckParts();
                part.id = partID;                                               //Устанавливаем ID детали
                part.health = partHealth;                                       //Устанавливаем здоровье детали
                parts[currentPartID] = part;                                    //Устанавливаем её в место
                xml.tbotxml.truckParts.Add(part);                               //Добавляем деталь в список активной базы
                xml.tbotxml.myParts[i].count--;                                 //Минусуем один елемент детали
                if (xml.tbotxml.myParts[i].count <= 0)                          //Если данная деталь последняя из списка при данном здоровье
                    xml.tbotxml.myParts.RemoveAt(i);                            //Выкидываем запись из списка
                break;
            }
        }

        #region Задний интерфейс
        addPartBG[currentPartID].SetActive(false);                              //Выключаем подложку
        addPartIcon[currentPartID].sprite =
            Resources.Load<Sprite>("ItemIcons/Icon_" + partID);//Устанавливаем иконку детали
        addPartIcon[currentPartID].gameObject.SetActive(true);                  //Включаем иконку
        addPartPlus[currentPartID].SetActive(false);                            //Выключаем надпись "ВЫБРАТЬ"
        addPartMinus[currentPartID].SetActive(true);                            //Включаем надпись "ОТМЕНА"
        addPartButton[currentPartID].onClick.RemoveAllListeners();              //Очищаем слушателей кнопки "ВЫБРАТЬ/ОТМЕНА"
        int tempID = currentPartID;
        addPartButton[currentPartID].onClick.AddListener(() => { CancelPart(tempID); });//Отмена выбора детали
        partsPanel.SetActive(false);                                            //Выключаем панель деталей
        #endregion
    }
    public void CancelPart(int buttonID) {                                      //Отмена выбора детали
        sound.PlayOneShot(cancelClip);                                          //Щёлчок

        currentPartID = buttonID;                                               //Ставим отменяемый ID места детали
        #region Задний интерфейс
        addPartBG[buttonID].SetActive(true);                                    //Включаем подложку
        addPartIcon[buttonID].sprite = null;                                    //Отменяем иконку
        addPartIcon[buttonID].gameObject.SetActive(false);                      //Выключаем иконку
        addPartPlus[buttonID].SetActive(true);                                  //Включаем надпись "ВЫБРАТЬ"
        addPartMinus[buttonID].SetActive(false);                                //Выключаем надпись "ОТМЕНА"
        addPartButton[buttonID].onClick.RemoveAllListeners();                   //Очищаем слушателей кнопки "ВЫБРАТЬ/ОТМЕНА"
        int tempID = buttonID;
        addPartButton[buttonID].onClick.AddListener(() => { OpenPartSelection(tempID); });//Открываем панель выбора
        #endregion

        for (int i = 0; i < xml.tbotxml.truckParts.Count; i++) {                //Для каждой детали, что есть в списке
            if (xml.tbotxml.truckParts[i].id == parts[buttonID].id && 
                xml.tbotxml.truckParts[i].health == parts[buttonID].health) {   //Ищем отменяемую деталь
                MyParts item = new MyParts();
                item.id = xml.tbotxml.truckParts[i].id; 
                item.health = xml.tbotxml.truckParts[i].health;                 //Получаем здоровье отменяемой детали
                item.count = 1;                                                 //Колличество в единицах
                xml.tbotxml.myParts.Add(item);                                  //Отправляем деталь в список деталей аккаунта
                xml.tbotxml.truckParts.RemoveAt(i);                             //Выкидываем деталь из базы            
                break;                                                          //Выходим из цикла
            }
        }
    }
    #endregion

    public void StartBase() {                                                   //Запускаем базу
        sound.PlayOneShot(click);                                               //Щёлчок
        xml.Save();                                                             //Сохраняемся
        loader.level = "Battle" + currentBaseID;                                //Устанавливаем сцену
        loader.back = false;                                                    //Устанавливаем опцию
        SceneManager.LoadScene("Loading");                                      //Загружаемся
    }
    #endregion
    #region Чемпионатный бой
    public void OpenChampFight(int areaID) {                                            //Открытие чемпионатного боя
        sound.PlayOneShot(click);                                                       //Щёлчок
        baseHeader.text = Locale.GetDescription("champFight").ToUpper() + " #" + areaID + ". " + Locale.GetDescription("cargo").ToUpper();//Устанавливаем заголовок
        addRobotButton.onClick.RemoveAllListeners();                                    //Очищаем слушателей кнопки "ВЫБРАТЬ/ОТМЕНА"
        addRobotButton.onClick.AddListener(() => { OpenRobotSelection(); });            //Включаем слушателя кнопки выбора робота

        for (int i = 0; i < addPartButton.Length; i++) {                                //Для всех кнопок выбора деталей
            addPartButton[i].enabled = false;                                           //Выключаем клик
        }

        currentBaseID = areaID;                                                         //Устанавливаем номер боя
        startButton.onClick.RemoveAllListeners();                                       //Очищаем слушателей кнопки "СТАРТ"
        startButton.onClick.AddListener(() => { StartChampFight(); });                  //Добавляем слушателя

        basePanel.SetActive(true);                                                      //Включаем панель базы
    }
    public void StartChampFight() {                                                     //Чемпионатный бой
        sound.PlayOneShot(click);                                                       //Щёлчок
        if (xml.tbotxml.activeRobot != null) {                                          //Если робот активный
            xml.Save();                                                                 //Сохраняемся
            loader.level = "ChampFight";                                                //Устанавливаем сцену
            loader.areaID = currentBaseID;                                              //Устанавливаем номер боя
            loader.back = false;                                                        //Устанавливаем опцию
            SceneManager.LoadScene("Loading");                                          //Загружаемся
        }
    }
    #endregion
    #region Чемпионатная стройка
    public void OpenChampConstruct(int areaID) {                                        //Открытие чемпионатной стройки
        sound.PlayOneShot(click);

        currentBaseID = areaID;                                                         //Устанавливаем номер чемпионатной стройки
        switch (areaID) {                                                               //Определяем зону чемпионатной стройки
            case 1: constructCost = 25; break;                                          //Город
            case 2: constructCost = 40; break;                                          //Поселение
            case 3: constructCost = 55; break;                                          //Посёлок
            case 4: constructCost = 70; break;                                          //Руины
        }

        champConstructCost.text = constructCost.ToString();                             //Устанавливаем стоимость чемпионатной стройки

        champConstructPanel.SetActive(true);                                            //Включаем панель чемпионатной стройки
    }
    public void CloseChampConstruct() {                                                 //Закрытие чемпионатной стройки
        champConstructPanel.SetActive(false);
        sound.PlayOneShot(click);
    }
    public void StartChampConstruct() {                                                 //Чемпионатная стройка
        sound.PlayOneShot(click);                                                       //Щёлчок
        if (xml.tbotxml.coins >= constructCost) {                                       //Если хватает денег
            sound.PlayOneShot(coinsClip);                                               //Звук списания денег
            xml.tbotxml.coins -= constructCost;                                         //Списываем
            xml.Save();                                                                 //Сохраняемся
            loader.level = "ChampConstruct";                                            //Устанавливаем сцену
            loader.areaID = currentBaseID;                                              //Устанавливаем сложность стройки
            loader.back = false;                                                        //Устанавливаем опцию
            SceneManager.LoadScene("Loading");                                          //Загружаемся
        } else {                                                                        //Иначе
            sound.PlayOneShot(cancelClip);                                              //Звук отмены
        }
    }
    #endregion
    #region Свалка
    public void OpenTrash(int areaID) {                                                 //Открытие свалки
        sound.PlayOneShot(click);                                                       //Щёлчок

        currentBaseID = areaID;                                                         //Устанавливаем номер свалки
        trashHeader.text = Locale.GetDescription("trash").ToUpper() + " #" + areaID;    //Устанавливаем заголовок панели

        botsSlider.maxValue = xml.tbotxml.bots;                                         //Устанавливаем максимум слайдера роботов
        botsSlider.value = 0;                                                           //Устанавливаем ноль выбора
        ChangeBots();                                                                   //Обновляем табло выбора

        switch (areaID) {                                                               //Параметры свалки
            case 1:                                                                     //Город
                botsActiveCounter.text = xml.tbotxml.trash1.Count.ToString();           //Устанавливаем счётчик в колличество роботов на свалке
                if (xml.tbotxml.trash1.Count > 0) {                                     //Если там есть роботы
                    TimeSpan diff = Convert.ToDateTime(xml.tbotxml.trash1[0]) - 
                        System.DateTime.Now;                                            //Выписываем ближайший таймер
                    botsReturnTime.text = Helpers.FormatSeconds((float)diff.TotalSeconds);//Устанавливаем ближайший таймер
                }
                else 
                    botsReturnTime.text = "--:--:--";                                   //Иначе - устанавливаем заглушку
                break;
            case 2:                                                                     //Поселение
                botsActiveCounter.text = xml.tbotxml.trash2.Count.ToString();           //Устанавливаем счётчик в колличество роботов на свалке
                if (xml.tbotxml.trash2.Count > 0) {                                     //Если там есть роботы
                    TimeSpan diff = Convert.ToDateTime(xml.tbotxml.trash2[0]) - 
                        System.DateTime.Now;                                            //Выписываем ближайший таймер
                    botsReturnTime.text = Helpers.FormatSeconds((float)diff.TotalSeconds);//Устанавливаем ближайший таймер
                }
                else
                    botsReturnTime.text = "--:--:--";                                   //Иначе - устанавливаем заглушку
                break;
            case 3:                                                                     //Посёлок
                botsActiveCounter.text = xml.tbotxml.trash3.Count.ToString();           //Устанавливаем счётчик в колличество роботов на свалке
                if (xml.tbotxml.trash3.Count > 0) {                                     //Если там есть роботы
                    TimeSpan diff = Convert.ToDateTime(xml.tbotxml.trash3[0]) - 
                        System.DateTime.Now;                                            //Выписываем ближайший таймер
                    botsReturnTime.text = Helpers.FormatSeconds((float)diff.TotalSeconds);//Устанавливаем ближайший таймер
                }
                else
                    botsReturnTime.text = "--:--:--";                                   //Иначе - устанавливаем заглушку
                break;
            case 4:                                                                     //Руины
                botsActiveCounter.text = xml.tbotxml.trash4.Count.ToString();           //Устанавливаем счётчик в колличество роботов на свалке
                if (xml.tbotxml.trash4.Count > 0) {                                     //Если там есть роботы
                    TimeSpan diff = Convert.ToDateTime(xml.tbotxml.trash4[0]) - 
                        System.DateTime.Now;                                            //Выписываем ближайший таймер
                    botsReturnTime.text = Helpers.FormatSeconds((float)diff.TotalSeconds);//Устанавливаем ближайший таймер
                }
                else
                    botsReturnTime.text = "--:--:--";                                   //Иначе - устанавливаем заглушку
                break;
        }

        trashPanel.SetActive(true);                                                     //Включаем панель выброса роботов
    }
    public void CloseTrash() {                                                          //Закрытие свалки
        trashPanel.SetActive(false);
        sound.PlayOneShot(click);
    }
    public void ChangeBots() {                                                          //Изменение количества отправленных ботов
        sound.PlayOneShot(botsSliderClip);                                              //Щёлчок ползунка
        botsCurrentCounter.text = botsSlider.value.ToString() + "/" + botsSlider.maxValue;//Устанавливаем таблицу счётчика роботов
    }
    public void AddBots() {                                                             //Кнопка отправки роботов
        sound.PlayOneShot(click);                                                       //Щёлчок
        if (botsSlider.value != 0) {                                                    //Если количество больше нуля
            switch (currentBaseID) {                                                    //Определяем запрашиваемую свалку
                case 1:                                                                 //Для города
                    for (int i = 0; i < botsSlider.value; i++) {                        //Крутимся по количеству роботов
                        xml.tbotxml.trash1.Add(System.DateTime.Now.AddHours(3).ToString());//Отправляем на свалку и ставим время возвращения
                    }
                    trash1.text = xml.tbotxml.trash1.Count.ToString();                  //Устанавливаем табло на меню состояния базы
                    break;
                case 2:                                                                 //Для поселения
                    for (int i = 0; i < botsSlider.value; i++) {                        //Крутимся по количеству роботов
                        xml.tbotxml.trash2.Add(System.DateTime.Now.AddHours(4).ToString());//Отправляем на свалку и ставим время возвращения
                    }
                    trash2.text = xml.tbotxml.trash2.Count.ToString();                  //Устанавливаем табло на меню состояния базы
                    break;
                case 3:                                                                 //Для посёлка
                    for (int i = 0; i < botsSlider.value; i++) {                        //Крутимся по количеству роботов
                        xml.tbotxml.trash3.Add(System.DateTime.Now.AddHours(5).ToString());//Отправляем на свалку и ставим время возвращения
                    }
                    trash3.text = xml.tbotxml.trash3.Count.ToString();                  //Устанавливаем табло на меню состояния базы
                    break;
                case 4:                                                                 //Для руин
                    for (int i = 0; i < botsSlider.value; i++) {                        //Крутимся по количеству роботов
                        xml.tbotxml.trash4.Add(System.DateTime.Now.AddHours(6).ToString());//Отправляем на свалку и ставим время возвращения
                    }
                    trash4.text = xml.tbotxml.trash4.Count.ToString();                  //Устанавливаем табло на меню состояния базы
                    break;
            }
            xml.tbotxml.bots -= Mathf.RoundToInt(botsSlider.value);                     //Списываем ботов пользователя
            botsCounter.text = xml.tbotxml.bots.ToString();                             //Устанавливаем табло на меню состояния базы
            xml.Save();                                                                 //Сохраняемся
            trashPanel.SetActive(false);                                                //Закрываем панель выброса роботов
            sound.PlayOneShot(botsAddClip);                                             //Звук отправки
        }
    }
    #endregion
    #endregion

    public void BackToGarage() {                                                        //Метод возвращения к гаражу
        sound.PlayOneShot(click);                                                       //Щёлчок

        if (xml.tbotxml.noads == false) {                                               //Если реклама включённа
            if (UnityEngine.Random.value <= 0.5f) {                                     //Если сгенерируется 50% и ниже - показываем рекламу
                ads.ShowAds();                                                          //Показываем рекламу
            }
        }

        loadConsole.text += Locale.GetDescription("loading").ToUpper() + "...";         //Выводим в консоль надпись "загрузка"
        anim.SetTrigger("Loading");                                                     //Играем анимацию сокрытия
        StartCoroutine("Loading");                                                      //Запускаем корутину загрузки
    }
    IEnumerator Loading() {                                                             //Корутина загрузки
        yield return new WaitForEndOfFrame();                                           //Ожидаем конца кадра
        AsyncOperation async = SceneManager.LoadSceneAsync("Garage");                   //Загружаем сцену
        async.allowSceneActivation = false;                                             //Запрещаем ей активироваться
        for (int i = 0; i < 150; i++) {
            yield return new WaitForEndOfFrame();                                       //Ожидаем конца кадра
        }
        Loader loaderL = GameObject.FindGameObjectWithTag("Loader")
            .GetComponent<Loader>();                                                    //Находим загрузчик на сцене со всеми константами
        async.allowSceneActivation = true;                                              //Разрешаем активацию
    }
}
